using System;
using System.Collections.Generic;
using System.Drawing;

namespace Concept.Utils
{
    /// <summary>
    /// Hierarchical store whose paths are always relative to this node; XmlConfigFile is one
    /// implementation, used by UserPreference. Scalar reads never signal absence: a missing or
    /// unreadable item yields defaultValue, so a caller cannot tell a stored default from a missing
    /// one without HasItem. Array reads instead return null when there is no node. ReadBinary and
    /// ReadImage also take explicit defaults. Read problems are reported only through
    /// messageCollector, and writes take no collector.
    /// </summary>
    public interface IDataStoreNode
    {
        /// <summary>
        /// Path to this node of the data-store
        /// </summary>
        /// <value>
        /// Path to this node of the data-store
        /// </value>
        string Path { get; }

        /// <summary>
        /// Returns true if an item or a node exists at the specified path.
        /// </summary>
        /// <param name="path">Relative path to a node</param>
        /// <returns>True if an item or a node exists at the specified path.</returns>
        bool HasItem(string path);

        /// <summary>
        /// Returns the node with a relative path.
        /// </summary>
        /// <param name="path">Relative path to the node.</param>
        /// <param name="forceCreate">Ensures a node is created if none is found at the specified path.</param>
        /// <returns>Node at the specified path. Can be null if the path doesn't explicitly specify a node.</returns>
        IDataStoreNode GetNode(string path, bool forceCreate);

        /// <summary>
        /// Deletes a data item located at the path from its parent node.
        /// </summary>
        /// <param name="path">Relative path to a data item .</param>
        void DeleteItem(string path);

        /// <summary>
        /// Removes the content of this node.
        /// </summary>
        void Clear();


        // Methods : Reading/Writing Simple Data Type

        #region Methods : Reading/Writing Simple Data Type

        /// <summary>
        /// Reads a simple data type located at the path as a bool, returns the value if it succeeds or defaultValue if
        /// there is no node found at the path or if it fails to read it.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="defaultValue">Value returned if there is no node found at the path.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The value read or defaultValue if the reading fails.</returns>
        bool ReadBool(string path, bool defaultValue, IMessageCollector messageCollector = null);

        /// <summary>
        /// Writes a simple data type at the path as an bool.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="value">Value to write.</param>
        void WriteBool(string path, bool value);

        /// <summary>
        /// Reads a simple data type located at the path as an int, returns the value if it succeeds or defaultValue if
        /// there is no node found at the path or if it fails to read it.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="defaultValue">Value returned if there is no node found at the path.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The value read or defaultValue if the reading fails.</returns>
        int ReadInt(string path, int defaultValue, IMessageCollector messageCollector = null);

        /// <summary>
        /// Writes a simple data type at the path as an int.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="value">Value to write.</param>
        void WriteInt(string path, int value);

        /// <summary>
        /// Reads a simple data type located at the path as a double, returns the value if it succeeds or defaultValue if
        /// there is no node found at the path or if it fails to read it.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="defaultValue">Value returned if there is no node found at the path.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The value read or defaultValue if the reading fails.</returns>
        double ReadDouble(string path, double defaultValue, IMessageCollector messageCollector = null);

        /// <summary>
        /// Writes a simple data type at the path as an double.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="value">Value to write.</param>
        void WriteDouble(string path, double value);

        /// <summary>
        /// Reads a simple data type located at the path as a string, returns the value if it succeeds or defaultValue if
        /// there is no node found at the path or if it fails to read it.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="defaultValue">Value returned if there is no node found at the path.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The value read or defaultValue if the reading fails.</returns>
        string ReadString(string path, string defaultValue = "", IMessageCollector messageCollector = null);

        /// <summary>
        /// Writes a simple data type at the path as an string.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="value">Value to write.</param>
        void WriteString(string path, string value);

        #endregion

        // Methods : Reading/Writing Array of Simple Data Type

        #region Methods : Reading/Writing Array of Simple Data Type

        /// <summary>
        /// Reads an array of bool located at the path, returns the value read or null if there is no node.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The values read or null</returns>
        bool[] ReadBools(string path, IMessageCollector messageCollector);

        /// <summary>
        /// Writes the array of bool
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="newValue">Value to write.</param>
        void WriteBools(string path, IEnumerable<bool> newValue);

        /// <summary>
        /// Reads an array of int located at the path, returns the value read or null if there is no node.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The values read or null</returns>
        int[] ReadInts(string path, IMessageCollector messageCollector);

        /// <summary>
        /// Writes the array of int
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="newValue">Value to write.</param>
        void WriteInts(string path, IEnumerable<int> newValue);

        /// <summary>
        /// Reads an array of double located at the path, returns the value read or null if there is no node.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The values read or null</returns>
        double[] ReadDoubles(string path, IMessageCollector messageCollector);

        /// <summary>
        /// Writes the array of double
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="newValue">Value to write.</param>
        void WriteDoubles(string path, IEnumerable<double> newValue);

        /// <summary>
        /// Reads an array of string located at the path, returns the value read or null if there is no node.
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The values read or null</returns>
        string[] ReadStrings(string path, IMessageCollector messageCollector);

        /// <summary>
        /// Writes the array of string
        /// </summary>
        /// <param name="path">Relative path to a node.</param>
        /// <param name="newValue">Value to write.</param>
        void WriteStrings(string path, IEnumerable<string> newValue);

        #endregion

        // Methods : Reading/Writing Internal Data

        #region Methods : Reading/Writing Internal Data

        /// <summary>
        /// Reads a data as an array of byte, returns the value if it succeeds or defaultValue if
        /// there is no node found at the path or if it fails to read it.
        /// </summary>
        /// <param name="keyPath">Relative path to a node.</param>
        /// <param name="defaultValue">Value returned if there is no node found at the path.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>The value read or defaultValue if the reading fails.</returns>
        byte[] ReadBinary(string keyPath, byte[] defaultValue, IMessageCollector messageCollector);
        /// <summary>
        /// Writes an array of byte
        /// </summary>
        /// <param name="keyPath">Relative path to a node.</param>
        /// <param name="data">Value to write.</param>
        void WriteBinary(string keyPath, byte[] data);

        /// <summary>
        /// Reads an image located at the path, returns the image if it succeeds or defaultValue if
        /// there is no node found at the path or if it fails to read it.
        /// </summary>
        /// <param name="keyPath">Relative path to a node.</param>
        /// <param name="defaultImage">Value returned if there is no node found at the path.</param>
        /// <param name="messageCollector">Collector of messages.</param>
        /// <returns>Image read or defaultValue if the reading fails.</returns>
        Image ReadImage(string keyPath, Image defaultImage, IMessageCollector messageCollector);

        /// <summary>
        /// Writes an image
        /// </summary>
        /// <param name="keyPath">Relative path to a node.</param>
        /// <param name="image">Image to write.</param>
        void WriteImage(string keyPath, Image image);

        #endregion
    }
}
