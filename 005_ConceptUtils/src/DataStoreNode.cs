/*
 * Gives every data store node typed reading and writing on top of a few string primitives that a
 * subclass supplies: HasItem, DeleteItem, Clear, ReadString, WriteString, GetNode and GetPath.
 * Each IDataStoreNode member is implemented explicitly and routes through the interface back into
 * those primitives, so booleans, numbers, arrays, binary blobs and images all end up stored as
 * invariant-culture strings under dotted paths. Arrays are kept as a Count entry plus ItemN
 * entries, binary data as a Size entry plus hexadecimal Data text, and images as PNG bytes stored
 * through the binary path. Failed reads fall back to the caller's default and are reported to the
 * optional message collector.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Concept.Utils
{

	public abstract class DataStoreNode: IDataStoreNode
	{
		/// <summary>
		/// Joins every path segment built here, such as "Colors" + "." + "Count". It is static and
		/// writable, so changing it moves the composed paths of all nodes, and entries written
		/// under the old separator are no longer found.
		/// </summary>
		public static string NodePathSeparator = ".";
		
		#region Private Methods
		
		private string GetCountNodePath(string basePath)
		{
			// Array size entry: for basePath "Colors" this gives "Colors.Count".
			return basePath + NodePathSeparator + "Count";
		}
		
		private string GetItemNodePath(string basePath, int index)
		{
			// The index is formatted with the invariant culture so the path is the same on every
			// machine; index 3 under "Colors" gives "Colors.Item3".
			return basePath + NodePathSeparator + "Item" + index.ToString(CultureInfo.InvariantCulture);
		}
		
		private void EraseArrayEntries(string keyPath)
		{
			// Deletes Item0, Item1 and so on, and stops at the first index that is absent, so
			// entries after a gap stay behind. The Count entry is not touched here because every
			// writer below overwrites it. Example: with five stored items, writing a two-item
			// array rewrites Item0 and Item1 and leaves Item2 to Item4 deleted.
			for (int index = 0; (this as IDataStoreNode).HasItem(GetItemNodePath(keyPath, index)); index++)
				(this as IDataStoreNode).DeleteItem(GetItemNodePath(keyPath, index));
		}
		#endregion

		#region Public Commands

		#region Commands from the IDataStoreNode Interface

		bool IDataStoreNode.HasItem(string path)
		{
		    return HasItem(path);
		}

		void IDataStoreNode.DeleteItem(string path)
		{
		    DeleteItem(path);
		}

		void IDataStoreNode.Clear()
		{
		    Clear();
		}

		bool IDataStoreNode.ReadBool(string path, bool defaultValue, IMessageCollector messageCollector)
		{
			bool result;
			// ReadString gets no collector, so a missing entry is reported only once, below,
			// together with the default. An absent entry reads as empty text, which bool.TryParse
			// rejects, so missing and unparsable values both end on the default.
			if (bool.TryParse((this as IDataStoreNode).ReadString(path, "", null), out result))
				return result;
			
			ConceptUtilsUtils.WarnPropertyNotFound(messageCollector, this, path, defaultValue);
			return defaultValue;
		}

		void IDataStoreNode.WriteBool(string path, bool value)
		{
			(this as IDataStoreNode).WriteString(path, value.ToString(CultureInfo.InvariantCulture));
		}

		int IDataStoreNode.ReadInt(string path, int defaultValue, IMessageCollector messageCollector)
		{
			int result;
			// NumberStyles.Any with the invariant culture also accepts surrounding spaces and
			// thousands separators, so " 1,234 " reads as 1234; text that still fails to parse
			// gives the default.
			if (int.TryParse((this as IDataStoreNode).ReadString(path, "", null), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				return result;
			
			ConceptUtilsUtils.WarnPropertyNotFound(messageCollector, this, path, defaultValue);
			return defaultValue;
		}

		void IDataStoreNode.WriteInt(string path, int value)
		{
			(this as IDataStoreNode).WriteString(path, value.ToString(CultureInfo.InvariantCulture));
		}

		double IDataStoreNode.ReadDouble(string path, double defaultValue, IMessageCollector messageCollector)
		{
			double result;
			if (double.TryParse((this as IDataStoreNode).ReadString(path, "", null), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
				return result;
			
			ConceptUtilsUtils.WarnPropertyNotFound(messageCollector, this, path, defaultValue);
			return defaultValue;
		}

		void IDataStoreNode.WriteDouble(string path, double value)
		{
			(this as IDataStoreNode).WriteString(path, value.ToString(CultureInfo.InvariantCulture.NumberFormat));
		}

		string IDataStoreNode.ReadString(string path, string defaultValue, IMessageCollector messageCollector)
		{
			return ReadString(path, defaultValue, messageCollector);
		}

		void IDataStoreNode.WriteString(string path, string value)
		{
			WriteString(path, value);
		}
		
		bool[] IDataStoreNode.ReadBools(string keyPath, IMessageCollector messageCollector)
		{
			// A missing Count reads as 0 and gives an empty array; each missing or unreadable item
			// becomes false and is reported.
			int count = (this as IDataStoreNode).ReadInt(GetCountNodePath(keyPath), 0, messageCollector);
			bool[] result = new bool[count];
			for (int index = 0; index < count; index++)
				result[index] = (this as IDataStoreNode).ReadBool(GetItemNodePath(keyPath, index),false, messageCollector);
			return result;
		}
		void IDataStoreNode.WriteBools(string keyPath, IEnumerable<bool> newValue)
		{
			// Old entries are erased first so a shorter array leaves no stale ItemN past its end;
			// Count is written last, from the number of values actually enumerated.
			EraseArrayEntries(keyPath);
			int index = 0;
			foreach (bool value in newValue)
			{
				(this as IDataStoreNode).WriteBool(GetItemNodePath(keyPath, index),  value);
				index++;	
			}
			(this as IDataStoreNode).WriteInt(GetCountNodePath(keyPath), index);	
		}
		int[] IDataStoreNode.ReadInts(string keyPath, IMessageCollector messageCollector)
		{
			int count = (this as IDataStoreNode).ReadInt(GetCountNodePath(keyPath), 0, messageCollector);
			int[] result = new int[count];
			for (int index = 0; index < count; index++)
				result[index] = (this as IDataStoreNode).ReadInt(GetItemNodePath(keyPath, index), 0, messageCollector);
			return result;
		}
		void IDataStoreNode.WriteInts(string keyPath, IEnumerable<int> newValue)
		{
			EraseArrayEntries(keyPath);
			int index = 0;
			foreach (int value in newValue)
			{
				(this as IDataStoreNode).WriteInt(GetItemNodePath(keyPath, index),  value);
				index++;	
			}
			(this as IDataStoreNode).WriteInt(GetCountNodePath(keyPath), index);	
		}
		double[] IDataStoreNode.ReadDoubles(string keyPath, IMessageCollector messageCollector)
		{
			int count = (this as IDataStoreNode).ReadInt(GetCountNodePath(keyPath), 0, messageCollector);
			double[] result = new double[count];
			for (int index = 0; index < count; index++)
				result[index] = (this as IDataStoreNode).ReadDouble(GetItemNodePath(keyPath, index), 0, messageCollector);
			return result;
		}
		void IDataStoreNode.WriteDoubles(string keyPath, IEnumerable<double> newValue)
		{
			EraseArrayEntries(keyPath);
			int index = 0;
			foreach (double value in newValue)
			{
				(this as IDataStoreNode).WriteDouble(GetItemNodePath(keyPath, index),  value);
				index++;	
			}
			(this as IDataStoreNode).WriteInt(GetCountNodePath(keyPath), index);	
		}
		string[] IDataStoreNode.ReadStrings(string keyPath, IMessageCollector messageCollector)
		{
			int count = (this as IDataStoreNode).ReadInt(GetCountNodePath(keyPath), 0, messageCollector);
			string[] result = new string[count];
			for (int index = 0; index < count; index++)
				result[index] = (this as IDataStoreNode).ReadString(GetItemNodePath(keyPath, index), "", messageCollector);
			return result;
		}
		void IDataStoreNode.WriteStrings(string keyPath, IEnumerable<string> newValue)
		{
			// Unlike the other array writers, this counts the values in a first pass and writes
			// Count before the items, so the sequence is enumerated twice.
			EraseArrayEntries(keyPath);
			
			int count = 0;
			foreach (string value in newValue)
				count++;

			(this as IDataStoreNode).WriteInt(GetCountNodePath(keyPath), count);

			int index = 0;
			foreach (string value in newValue)
			{
				(this as IDataStoreNode).WriteString(GetItemNodePath(keyPath, index),  value);
				index++;	
			}
		}

		byte[] IDataStoreNode.ReadBinary(string keyPath, byte[] defaultValue, IMessageCollector messageCollector)
		{
			byte[] result;
			int length;
			// Size holds the byte count; when it is zero or absent the default is returned without
			// reading Data.
			length = (this as IDataStoreNode).ReadInt(keyPath + NodePathSeparator + "Size" , 0, messageCollector);
			if (length > 0)
			{
				try
				{
					string data;
					XmlTextReader reader;
					data = ReadString(keyPath + NodePathSeparator + "Data", "", messageCollector);
					// The hexadecimal text is wrapped in a root element so XmlTextReader can parse
					// it; Read moves onto that element and ReadBinHex decodes up to length bytes
					// from its content.
					reader = new XmlTextReader(new StringReader("<root>" + data + "</root>"));
					reader.Read();
					result = new byte[length];
					reader.ReadBinHex(result, 0, length);
				}
				catch (Exception E)
				{
					// Any failure while parsing or decoding is reported with the exception type
					// and message, and the default replaces the partly filled array.
					if (messageCollector != null) 
						messageCollector.Add(Intl.Format("Concept.Utils.DataStoreNode.ExceptionWhileReading", "Exception {0} with message {1}while reading {2}", E.GetType().FullName, E.Message, keyPath));
					result = defaultValue;
				}
			}
			else
				result = defaultValue;
			return result;
		}

		void IDataStoreNode.WriteBinary(string keyPath, byte[] data)
		{
			// A null array only sets Size to 0; any old Data text is left in place, but ReadBinary
			// ignores it because it checks Size first.
			if (data != null)
			{
				StringWriter writer = new StringWriter();
				// WriteBinHex emits two hexadecimal characters per byte, so the bytes {0x0A, 0xFF}
				// become "0AFF", stored with Size 2.
				new XmlTextWriter(writer).WriteBinHex(data, 0, data.Length);
				(this as IDataStoreNode).WriteInt(keyPath + NodePathSeparator + "Size", data.Length);
				(this as IDataStoreNode).WriteString(keyPath + NodePathSeparator + "Data", writer.ToString());
			}
			else
				(this as IDataStoreNode).WriteInt(keyPath + NodePathSeparator + "Size", 0);
		}

		Image IDataStoreNode.ReadImage(string keyPath, Image defaultImage, IMessageCollector messageCollector)
		{
			Image result;
			byte[] data;
			// Passing null as the default makes a null result mean nothing stored or unreadable,
			// and in both cases the caller's default image is used.
			data = (this as IDataStoreNode).ReadBinary(keyPath, null, messageCollector);
			if (data != null)
			{
				try
				{
					// Image.FromStream decodes whatever image format the bytes hold; a decoding
					// failure is reported and gives the default image.
					result = Image.FromStream(new MemoryStream(data));
				}
				catch (Exception E)
				{
					if (messageCollector != null) 
						messageCollector.Add(Intl.Format("Concept.Utils.DataStoreNode.ExceptionWhileReading", "Exception {0} with message {1}while reading {2}", E.GetType().FullName, E.Message, keyPath));
					result = defaultImage;
				}
			}
			else
				result = defaultImage;
			return result;
		}

		void IDataStoreNode.WriteImage(string keyPath, Image image)
		{
			if (image != null)
			{
				MemoryStream writer = new MemoryStream();
				// Every image is re-encoded as PNG before it is stored, whatever its original
				// format.
				image.Save(writer, ImageFormat.Png);
				(this as IDataStoreNode).WriteBinary(keyPath, writer.ToArray());
			}
			else
				(this as IDataStoreNode).WriteBinary(keyPath, null);
		}

		IDataStoreNode IDataStoreNode.GetNode(string path, bool forceCreate)
		{
		    return GetNode(path, forceCreate);
		}

	    string IDataStoreNode.Path
	    {
	        get { return GetPath(); }
	    }

		#endregion

		#endregion

		#region Abstract Methods
		/// <summary>
		/// A concrete store must provide these primitives; every typed member above reaches the
		/// storage only through them.
		/// </summary>
		public abstract bool HasItem(string path);

        public abstract void DeleteItem(string path);

        public abstract void Clear();
		
		public abstract string ReadString(string path, string defaultValue = "", IMessageCollector messageCollector = null);
		
		public abstract void WriteString(string path, string value);

		public abstract IDataStoreNode GetNode(string path, bool forceCreate);
		
		public abstract string GetPath();

		#endregion
	}

}
