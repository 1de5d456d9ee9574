/*
 * Loads an XML configuration file and answers XPath queries relative to its root element,
 * returning empty values when the file or node is absent. Loaded instances are cached by name in a
 * static dictionary guarded by a reader-writer lock.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

namespace prirovik.utils
{
	public class Config
	{
		public Config(string filename, bool ignoreFileError = false, string rootname = "config")
		{
			_doc = new XmlDocument();
			_doc.XmlResolver = null;
			_filename = filename;
			try
			{
				_doc.Load(filename);
			}
			catch (IOException)
			{
				// Only IOException, such as a missing file, is tolerated; malformed XML still
				// throws. An unloaded document leaves the root null, so IsValid is false.
				if (!ignoreFileError) throw;
			}
			_root = _doc.SelectSingleNode("/" + (string.IsNullOrEmpty(rootname) ? "config" : rootname)) as XmlElement;
		}

		public bool IsValid => _root != null;

		public string GetText(string xpath)
		{
			XmlNode node = IsValid ? _root.SelectSingleNode(xpath) : null;
			return node != null ? node.InnerText : "";
		}

		public void WriteText(string xpath, string value)
		{
			XmlNode node = IsValid ? _root.SelectSingleNode(xpath) : null;
			if (node != null)
			{
				node.InnerText = value;
				// Each successful write saves the whole document to its file, and nodes that do
				// not exist are not created.
				_doc.Save(_filename);
			}
		}

		public string GetAttribute(string xpath, string attr)
		{
			XmlElement node = IsValid ? _root.SelectSingleNode(xpath) as XmlElement : null;
			return node != null ? node.GetAttribute(attr) : "";
		}

		public string[] GetList(string xpath)
		{
			// The XPath must select elements only; any other node kind makes the Cast throw.
			return IsValid ? _root.SelectNodes(xpath).Cast<XmlElement>()
				.Select(e => e.InnerText).ToArray() : new string[0];
		}

		private XmlDocument _doc; private string _filename;
		private XmlElement _root;

		public static Config Get(string name, bool ignoreFileError = false)
		{
			Config instance = null;
			_lock.AcquireReaderLock(-1);
			_instances.TryGetValue(name, out instance);
			_lock.ReleaseReaderLock();
			// A cached invalid instance is reused only when the caller ignores file errors.
			// Otherwise the file is loaded again and replaces the cache entry.
			if (instance != null && (ignoreFileError || instance.IsValid)) return instance;
			// A name without a dot gets the extension, so "app" loads "app.config" while "db.xml"
			// is kept.
			var filename = name.Contains('.') ? name : name + ".config";
			instance = new Config(FileUtils.GetFullPath(filename), ignoreFileError);
			Add(name, instance);
			return instance;
		}

		public static void Add(string name, Config instance)
		{
			_lock.AcquireWriterLock(-1);
			_instances[name] = instance;
			_lock.ReleaseWriterLock();
		}

		private static Dictionary<string, Config> _instances = new Dictionary<string, Config>();
		private static readonly ReaderWriterLock _lock = new ReaderWriterLock();
	}
}
