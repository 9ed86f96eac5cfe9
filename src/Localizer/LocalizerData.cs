/*
 * Holds one language's localization strings, each a uniquely keyed entry with a category, value,
 * comment and speaker, and moves them between memory, XML, plain text and spreadsheets. Load and
 * Save pick the XML or text format from the file name's extension, and Load parses into a separate
 * instance before copying its language, entries and file type over. The XML save writes an index
 * file listing categories plus one file per category beside it. The XML load reads that layout, or
 * an older single-file layout when the version is 0 or absent. ExportXls writes one sheet per
 * speaker, or per category when the speaker is empty, and ImportXls reads those sheets back into
 * keys that already exist.
 */
using System;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;

using ExcelLibrary.SpreadSheet;




namespace CALLADEX
{
	/// <summary>
	/// Set by LoadFromXml and LoadFromTxt and copied by Load; Save ignores it and chooses the
	/// format from the file extension instead.
	/// </summary>
	public enum FileType
	{
		Xml,
		Text
	}
	
	
	//////////////////////////////
	// Localizer
	//////////////////////////////
	public class LocalizerData
	{
		/// <summary>
		/// Category has no setter, so an entry keeps the category it was built with; sorting orders
		/// entries by category, then by key.
		/// </summary>
		public class Entry : IComparable
		{
			protected string key;
			protected string category;
			protected string value;
			protected string comment;
			protected string speaker;

			public Entry(string key, string category, string value, string comment, string speaker)
			{
				this.key = key;
				this.category = category;
				this.value = value;
				this.comment = comment;
				this.speaker = speaker;
			}
				
			/// <summary>
			/// Setting Key directly does not re-key the owning dictionary; RenameEntry updates both
			/// together.
			/// </summary>
			public string Key { get { return key; } set { key = value; } }
			public string Category { get { return category; } }
			public string Value { get { return this.value; } set { this.value = value; } }
			public string Comment { get { return comment; } set { comment = value; } }
			public string Speaker { get { return speaker; } set { speaker = value; } }
			
			/// <summary>
			/// The cast fails with InvalidCastException for a non-Entry argument, and a null
			/// argument fails on other.category. Example: ("Menu","b") against ("Menu","a") has
			/// equal categories, so the key comparison decides and the result is positive.
			/// </summary>
			public int CompareTo(object obj)
			{
				Entry other = (Entry)obj;
				int result = category.CompareTo(other.category);
				if(result == 0)
					result = key.CompareTo(other.key);
				return result;
			}
		}

		
		// Exception Classes
		public class LocalizationException : System.Exception
		{
			public LocalizationException() {}
			public LocalizationException(string message) : base(message) {}
			public LocalizationException(string message, System.Exception inner) : base(message, inner) {}
		}
		public class DuplicateException : LocalizationException
		{
			public DuplicateException() : base() {}
			public DuplicateException(string message) : base(message) {}
			public DuplicateException(string message, System.Exception inner) : base(message, inner) {}
		}

	
		// Members
		protected FileType fileType;
		protected string filename;
		protected string language;
		/// <summary>
		/// Keyed by Entry.Key; AddEntry, RenameEntry and the Entries setter keep each dictionary
		/// key equal to its entry's Key.
		/// </summary>
		protected Dictionary<string, Entry> entries;


		/// <summary>
		/// The file name is used later by Save and Load, which infer the format from its extension.
		/// </summary>
		public LocalizerData(string filename)
		{
			entries = new Dictionary<string, Entry>();
			language = "";
			
			// Default the file type to XML
			this.filename = filename;
			this.fileType = FileType.Xml;
		}

		public LocalizerData()
		{
			entries = new Dictionary<string, Entry>();
			language = "";
			filename = "";
			fileType = FileType.Xml;
		}
		
		public override string ToString()
		{
			return language;
		}

		// Managment methods
		public void AddEntry(Entry entry)
		{
			// Dictionary.Add throws ArgumentException on a repeated key; it is rethrown as
			// DuplicateException, so the first entry with a key stays in place.
			try
			{
				entries.Add(entry.Key, entry);
			}
			catch(ArgumentException e)
			{
				throw new DuplicateException("An entry with key " + entry.Key + " has already been added", e);
			}
		}
		
		/// <summary>
		/// A key that is not present is ignored without error.
		/// </summary>
		public void RemoveEntry(string key)
		{
			entries.Remove(key);
		}
		
		/// <summary>
		/// The lookup throws KeyNotFoundException for an unknown oldKey, and the duplicate check
		/// runs before anything changes, so either failure leaves the collection as it was.
		/// Renaming a key to itself passes the check and just removes and re-adds it.
		/// </summary>
		public void RenameEntry(string oldKey, string newKey)
		{
			Entry entry = entries[oldKey];
			if(oldKey != newKey && HasEntry(newKey))
				throw new DuplicateException("An entry with key " + newKey + " has already been added");
			entry.Key = newKey;
			
			entries.Remove(oldKey);
			entries.Add(newKey, entry);
		}

		public bool HasEntry(string key)
		{
			return entries.ContainsKey(key);
		}

		
		// Accessors
		public void   SetValue(string key, string value)   { entries[key].Value = value; }
		/// <summary>
		/// These accessors index the dictionary directly, so an unknown key throws
		/// KeyNotFoundException; ImportXls checks HasEntry before calling them.
		/// </summary>
		public string GetValue(string key)                 { return entries[key].Value; }

		public void   SetComment(string key, string comment){ entries[key].Comment = comment; }
		public string GetComment(string key)               { return entries[key].Comment; }

		public void   SetSpeaker(string key, string speaker){ entries[key].Speaker = speaker; }
		public string GetSpeaker(string key)               { return entries[key].Speaker; }

		
		
		// Clears entries
		public void ClearEntries() { entries.Clear(); }

		
		// Serialization methods
		public void Save()
		{
			// The extension match ignores case, so "strings.XML" saves as XML; no extension or any
			// other extension throws LocalizationException.
			string extension = System.IO.Path.GetExtension(FileName);
			if(string.Compare(extension, ".xml", true) == 0)
				SaveToXml(FileName, this);
			else
			if(string.Compare(extension, ".txt", true) == 0)
				SaveToTxt(FileName, this);
			else
				throw new LocalizationException("Invalid file extension.");
		}
		
		/// <summary>
		/// A parse failure throws before any field is assigned, leaving the current language and
		/// entries unchanged; FileName itself is never altered.
		/// </summary>
		public void Load()
		{
			LocalizerData localization = null;
			string extension = System.IO.Path.GetExtension(FileName);
			if(string.Compare(extension, ".xml", true) == 0)
				localization = LoadFromXml(FileName);
			else
			if(string.Compare(extension, ".txt", true) == 0)
				localization = LoadFromTxt(FileName);
			else
				throw new LocalizationException("Invalid file extension.");

			// The Entries getter returns a copy and the setter clears and refills this dictionary,
			// so the two instances share Entry objects but not the dictionary.
			if(localization != null)
			{            
				Language = localization.Language;
				Entries = localization.Entries;
				FileType = localization.FileType;
			}
		}
		
		// Excel connection
		public static void ExportXls(string file, LocalizerData data, LocalizerData reference)
		{
			ExcelLibrary.SpreadSheet.Workbook workbook = new ExcelLibrary.SpreadSheet.Workbook();
				
			int index = 1;
			// Entries are visited in dictionary order, and each one goes to the first sheet whose
			// name matches its speaker, or its category when the speaker is empty.
			foreach(Entry entry in data.Entries)
			{
				Worksheet worksheet = null;
				if(entry.Speaker != "")
				{
					for(int i = 0; i < workbook.Worksheets.Count && worksheet == null; i++)
					{
						if(workbook.Worksheets[i].Name == entry.Speaker)
							worksheet = workbook.Worksheets[i];
					}
				}
				else
				{
					for(int i = 0; i < workbook.Worksheets.Count && worksheet == null; i++)
					{
						if(workbook.Worksheets[i].Name == entry.Category)
							worksheet = workbook.Worksheets[i];
					}
				}
				// A new sheet starts with a header row; ImportXls relies on this column order,
				// reading the key from column 1, the translation from 3, the comment from 4 and
				// the speaker from 5.
				if(worksheet == null)
				{
					if(entry.Speaker != "")
						worksheet = new Worksheet(entry.Speaker);
					else
						worksheet = new Worksheet(entry.Category);
					worksheet.Cells[0, 0] = new Cell("Index");
					worksheet.Cells[0, 1] = new Cell("Key");
					worksheet.Cells[0, 2] = new Cell("Reference");
					worksheet.Cells[0, 3] = new Cell("Translation");
					worksheet.Cells[0, 4] = new Cell("Comment");
					worksheet.Cells[0, 5] = new Cell("Speaker");
					workbook.Worksheets.Add(worksheet);
				}		
				
				// Each entry is appended below the sheet's last used row, and that row number
				// becomes its Index; the first entry on a new sheet lands in row 1 with index 1.
				index = worksheet.Cells.LastRowIndex + 1;
				worksheet.Cells[index, 0] = new Cell(index);
				worksheet.Cells[index, 1] = new Cell(entry.Key);
				// Reference holds the same key's value from the other localization, or an empty
				// string when there is no reference or it lacks the key.
				worksheet.Cells[index, 2] = new Cell(reference != null && reference.HasEntry(entry.Key) ? reference.GetValue(entry.Key) : "");
				worksheet.Cells[index, 3] = new Cell(entry.Value);
				worksheet.Cells[index, 4] = new Cell(entry.Comment);
				worksheet.Cells[index, 5] = new Cell(entry.Speaker);
			}
		
		
			workbook.Save(file);
		}

		/// <summary>
		/// Every row on every sheet is read, including the header row. Rows whose key is not
		/// already in data are skipped, and the Index and Reference columns are ignored. Empty
		/// cells leave the existing value, comment or speaker as they were, and categories never
		/// change.
		/// </summary>
		public static void ImportXls(string file, LocalizerData data)
		{
			Workbook workbook = Workbook.Open(file);
			if(workbook != null)
			{
				for(int i = 0; i < workbook.Worksheets.Count; i++)
				{
					Worksheet worksheet = workbook.Worksheets[i];
					
					foreach(KeyValuePair<int, Row> pair in worksheet.Cells.Rows)
					{
						// Get the key
						Cell keyCell = pair.Value.GetCell(1);
						if(keyCell.IsEmpty)
							continue;
						
						string key = keyCell.Value.ToString();
						if(data.HasEntry(key))
						{
							// Get the string
							Cell strCell = pair.Value.GetCell(3);
							if(!strCell.IsEmpty)
								data.SetValue(key, strCell.Value.ToString());
							
							
							// Get the comment
							Cell commentCell = pair.Value.GetCell(4);
							if(!commentCell.IsEmpty)
								data.SetComment(key, commentCell.Value.ToString());
							
							// Speaker
							Cell speakerCell = pair.Value.GetCell(5);
							if(!speakerCell.IsEmpty)
								data.SetSpeaker(key, speakerCell.Value.ToString());
						}
					}
				}
			}
		}
		

		// Copy keys (with empty value) from another localization
		public void CopyKeys(LocalizerData other)
		{
			// Missing keys are added with the other entry's category and empty value, comment and
			// speaker; existing keys are left alone, so repeated calls add nothing new.
			foreach(Entry entry in other.Entries)
			{
				if(!HasEntry(entry.Key))
					AddEntry(new Entry(entry.Key, entry.Category, "", "", ""));
			}
		}

		// File Type
		public FileType FileType { get { return fileType; } set { fileType = value; } }
		
		// File Name
		public string FileName { get { return filename; } set { filename = value; } }


		// Language
		public string Language { get { return language; } set { language = value; } }
		
		// Entries
		public Entry[] Entries
		{
			// The returned array is a snapshot: adding or removing in it does not touch the
			// dictionary, but the Entry objects are shared, so changing their properties does.
			get
			{
				Entry[] results = new Entry[entries.Values.Count];
				entries.Values.CopyTo(results, 0);
				return results;
			}
			// The collection is cleared first, so afterward it holds exactly the given entries; a
			// repeated key makes Dictionary.Add throw with only the earlier entries added.
			set
			{
				entries.Clear();
				foreach(Entry entry in value)
					entries.Add(entry.Key, entry);
			}
		}
		
		
		// Categories
		public string[] Categories
		{
			// Each category is listed once, with the dictionary used as a set.
			get
			{
				Dictionary<string, string> tmpCategories = new Dictionary<string, string>();
				foreach(Entry entry in Entries)
				{
					if(!tmpCategories.ContainsKey(entry.Category))
						tmpCategories.Add(entry.Category, entry.Category);
				}
				
				string[] cats = new string[tmpCategories.Count];
				tmpCategories.Values.CopyTo(cats, 0);
				return cats;
			}
		}



		// Serialization
		protected static LocalizerData LoadFromXml(string file)
		{
			LocalizerData data = new LocalizerData();
			data.FileType = FileType.Xml;

			
			// Load the XML document
			XmlDocument document = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the document
			// loads.
			document.XmlResolver = null;
			// A missing file or malformed XML makes Load throw, and the exception propagates to
			// the caller.
			document.Load(file);
			if(document == null)
				return null;
			
			// Only the first localization element is read; without one, the result has an empty
			// language and no entries.
			XmlNodeList localizationNodes = document.GetElementsByTagName("localization");
			if(localizationNodes.Count > 0)
			{
				XmlElement localization = (XmlElement)localizationNodes[0];
				string language = localization.GetAttribute("language");
				string version = localization.HasAttribute("version") ? localization.GetAttribute("version") : "0";
				
				data.Language = language;
				
				
				// In the old layout, each child element of the root is a category named by its
				// tag, holding entry elements.
				if(version == "0")
				{
					foreach(XmlNode node in localization.ChildNodes)
					{
						// Text, whitespace and comment nodes between categories are skipped.
						if(node.GetType() != typeof(XmlElement))
							continue;
							
						XmlElement category = (XmlElement)node;
						string categoryName = category.Name;
						// GetElementsByTagName searches all descendants, so the first key, value,
						// comment and speaker found anywhere under an entry are used. An entry
						// without both a key and a value is skipped.
						foreach(XmlElement entryXml in category.GetElementsByTagName("entry"))
						{
							XmlNodeList keyNodes = entryXml.GetElementsByTagName("key");
							XmlNodeList valueNodes = entryXml.GetElementsByTagName("value");
							XmlNodeList commentNodes = entryXml.GetElementsByTagName("comment");
							XmlNodeList speakerNodes = entryXml.GetElementsByTagName("speaker");
							
							if(keyNodes.Count > 0 && valueNodes.Count > 0)
							{
								string key     = keyNodes[0].InnerText;
								string value   = valueNodes[0].InnerText;
								string comment = commentNodes.Count > 0 ? commentNodes[0].InnerText : "";
								string speaker = speakerNodes.Count > 0 ? speakerNodes[0].InnerText : "";

								try
								{
									data.AddEntry(new Entry(key, categoryName, value, comment, speaker));
								}
								catch(LocalizationException e) { Console.WriteLine(e.Message); }
							}
						}
					}
				}
				else
				{
					// In the newer layout, the index lists category elements with a name
					// attribute, and each category's entries come from a file of that name in the
					// index's directory. For example, an index loc\en.xml naming Menu reads
					// loc\Menu.xml, and a missing category file aborts the whole load.
					XmlNodeList categories = localization.GetElementsByTagName("category");
					foreach(XmlElement category in categories)
					{
						string name = category.GetAttribute("name");
						
						string filename = System.IO.Path.GetDirectoryName(file) + "\\" + name + ".xml";
						XmlDocument doc = new XmlDocument();
						doc.XmlResolver = null;
						doc.Load(filename);
						if(doc == null)
							continue;
							
						XmlNodeList categoryNodes = doc.GetElementsByTagName("localization");
						if(categoryNodes.Count == 0)
							continue;
						
						
						XmlElement categoryElement = (XmlElement)categoryNodes[0];
						foreach(XmlElement entryXml in categoryElement.GetElementsByTagName("entry"))
						{
							XmlNodeList keyNodes = entryXml.GetElementsByTagName("key");
							XmlNodeList valueNodes = entryXml.GetElementsByTagName("value");
							XmlNodeList commentNodes = entryXml.GetElementsByTagName("comment");
							XmlNodeList speakerNodes = entryXml.GetElementsByTagName("speaker");
							
							if(keyNodes.Count > 0 && valueNodes.Count > 0)
							{
								string key     = keyNodes[0].InnerText;
								string value   = valueNodes[0].InnerText;
								string comment = commentNodes.Count > 0 ? commentNodes[0].InnerText : "";
								string speaker = speakerNodes.Count > 0 ? speakerNodes[0].InnerText : "";
	
								try
								{
									// The category comes from the index's name attribute, not from
									// the category file.
									data.AddEntry(new Entry(key, name, value, comment, speaker));
								}
								catch(LocalizationException e) { Console.WriteLine(e.Message); }
							}
						}
					}					
				}
			}
			
			return data;
		}		

		/// <summary>
		/// Writes the version 1 layout that LoadFromXml reads back. Category files are named only
		/// by category, so index files for different languages in one directory would share them.
		/// </summary>
		protected static void SaveToXml(string file, LocalizerData localization)
		{
			XmlDocument document = new XmlDocument();
			
			// Declaration
			XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "UTF-8", "yes");
			document.AppendChild(declaration);

			XmlElement root = document.CreateElement("localization");
			root.SetAttribute("language", localization.Language);
			root.SetAttribute("version", "1");
			document.AppendChild(root);
			
			
			// Get a list of categories
			List<string> categoryNames = new List<string>();
			// Collects distinct category names in the order they are first seen, using a linear
			// search.
			foreach(Entry entry in localization.Entries)
			{
				bool found = false;
				foreach(string name in categoryNames)
				{
					if(entry.Category == name)
					{
						found = true;
						break;
					}
				}
				if(!found)
					categoryNames.Add(entry.Category);
			}
				
				
			string dir = System.IO.Path.GetDirectoryName(file);
			// An empty directory part means the file is relative to the current directory, so no
			// directory is created.
			if(!string.IsNullOrEmpty(dir) && !System.IO.Directory.Exists(dir))
				System.IO.Directory.CreateDirectory(dir);
				
				
			// For each category, create a section and a file
			foreach(string categoryName in categoryNames)
			{
				XmlElement category = document.CreateElement("category");
				category.SetAttribute("name", categoryName);
				root.AppendChild(category);
					
				
				// Create the category document
				XmlDocument catDoc = new XmlDocument();
				XmlDeclaration catDec = catDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
				catDoc.AppendChild(catDec);
			
				XmlElement catRoot = catDoc.CreateElement("localization");
				catRoot.SetAttribute("version", "1");
				catDoc.AppendChild(catRoot);
				
				// Add all entries for the category
				Entry[] entries = localization.Entries;
				foreach(Entry entry in entries)
				{
					if(entry.Category != categoryName)
						continue;
						
					// Create the node representing the entry
					XmlElement entryNode = catDoc.CreateElement("entry");
					catRoot.AppendChild(entryNode);
											
					// Add the key
					XmlElement keyNode = catDoc.CreateElement("key");
					keyNode.InnerText = entry.Key;
					entryNode.AppendChild(keyNode);

					// Add the value
					XmlElement valueNode = catDoc.CreateElement("value");
					valueNode.InnerText = entry.Value;
					entryNode.AppendChild(valueNode);
					
					// Add the comment
					XmlElement commentNode = catDoc.CreateElement("comment");
					commentNode.InnerText = entry.Comment;
					entryNode.AppendChild(commentNode);
					
					// Add the speaker
					XmlElement speakerNode = catDoc.CreateElement("speaker");
					speakerNode.InnerText = entry.Speaker;
					entryNode.AppendChild(speakerNode);
				}
				
				
				// Save the category doc
				string catFile = System.IO.Path.GetDirectoryName(file) + "\\" + categoryName + ".xml";
				catDoc.Save(catFile);
			}		
				
			// The index file is written last, after every category file it refers to has been
			// saved.
			document.Save(file);
		}
		
		
		// Import/Export strings to TXT files
		// Note: These are complete localization files! No other entity files in multiple files!
		protected static LocalizerData LoadFromTxt(string file)
		{
			LocalizerData data = new LocalizerData();
			data.FileType = FileType.Text;
			

			// Parse an imported text file
			StreamReader textFile = File.OpenText(file);
			if(textFile != null)
			{
				string allFile = textFile.ReadToEnd();
				textFile.Close();
				
				// Pull localization keys and localization strings
				MatchCollection keyValues = Regex.Matches(allFile, "[\\&](?'key'[\\w]+)\\s*\\=\\s*(?'value'.*)[\\&]");
				foreach(Match m in keyValues)
				{
					string key   = m.Groups["key"].ToString();
					string value = m.Groups["value"].ToString();
					
					try
					{
						// Text entries all share the fixed category "TXT" and have no comment or
						// speaker.
						data.AddEntry(new Entry(key, "TXT", value, "", ""));
					}
					catch(LocalizationException e) { Console.WriteLine(e.Message); }
				}
			}
			
			return data;
		}

		// Import/Export strings to TXT files
		protected static void SaveToTxt(string file, LocalizerData localization)
		{
			// FileMode.Create truncates an existing file. Only keys and values are written, one
			// "&key=value&" line per entry, so categories, comments and speakers are not kept.
			FileStream textFile = File.Open(file, System.IO.FileMode.Create);
			if(textFile != null)
			{
				StreamWriter writer = new StreamWriter(textFile, Encoding.UTF8);

				foreach(Entry entry in localization.Entries)
				{
					writer.WriteLine(String.Format("&{0}={1}&", entry.Key, entry.Value));
				}        
				// The writer buffers its text, so it must be flushed before the underlying stream
				// is closed, or the tail of the file would be lost.
				writer.Flush();
				textFile.Close();
			}
		}
		
		protected static bool WorksheetOfInterest(Worksheet ws)
		{
			// The match is an exact, case-sensitive comparison with the sheet name.
			return ws.Name == "i18n";
		}
	}
}
