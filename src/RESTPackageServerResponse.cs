/*
 * Maps a package-properties XML document onto plain classes with XmlSerializer and loads it from
 * either a file path or a byte array. PackagePropertiesStruct is the root and holds a product id
 * and a list of file entries. Each PackagePropertiesFileStruct carries one file's attributes, and
 * RelativeRootEnum fixes which text values the RelativeRoot attribute accepts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Office_2010_Starter_Offline_Setup_Tool
{
    [Serializable]
    [XmlType(AnonymousType = true)]
    [XmlRoot("PackageProperties", IsNullable = false)]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    public class PackagePropertiesStruct
    {
        [XmlAttributeAttribute("ProductId")]
        public string ProductId;

        /// <summary>
        /// Reads &lt;Files&gt;&lt;File .../&gt;&lt;/Files&gt;; if the Files element is absent, the
        /// initializer keeps the list empty rather than null.
        /// </summary>
        [XmlArray("Files")]
        [XmlArrayItem("File", IsNullable = false)]
        public List<PackagePropertiesFileStruct> Files = new List<PackagePropertiesFileStruct>();
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    public class PackagePropertiesFileStruct
    {
        [XmlAttributeAttribute("ID")]
        public string ID;

        [XmlAttributeAttribute("Type")]
        public string Type;

        [XmlAttributeAttribute("RelativePath")]
        public string RelativePath;

        /// <summary>
        /// Parsed as a 64-bit integer, so a non-numeric attribute makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        [XmlAttributeAttribute("ByteSize")]
        public long ByteSize;

        [XmlAttributeAttribute("ServerLocation")]
        public string ServerLocation;

        [XmlAttributeAttribute("Operation")]
        public string Operation;

        [XmlAttributeAttribute("Version")]
        public string Version;

        /// <summary>
        /// A missing attribute leaves the default DeviceRoot, while any text other than the two
        /// XmlEnum names makes Deserialize throw.
        /// </summary>
        [XmlAttributeAttribute("RelativeRoot")]
        public RelativeRootEnum RelativeRoot;

        [XmlAttributeAttribute("MetaName")]
        public string MetaName;

        /// <summary>
        /// Never read from or written to XML, so it is null after loading until other code sets it.
        /// </summary>
        [XmlIgnore]
        public string DestinationPath;
    }

    public class PackagePropertiesManager
    {
        public static PackagePropertiesStruct LoadStructureFromFile (string PackagePropertiesFilePath)
        {
            // The using block closes the file even when Deserialize throws, and that exception
            // then reaches the caller.
            using (TextReader textReader = new StreamReader (PackagePropertiesFilePath))
            {
                return (PackagePropertiesStruct)new XmlSerializer (typeof(PackagePropertiesStruct)).Deserialize (textReader);
            }
        }

        /// <summary>
        /// The stream covers the whole array from offset 0, so the bytes must hold only the XML
        /// document.
        /// </summary>
        public static PackagePropertiesStruct LoadStructureFromData (byte[] PackagePropertiesData)
        {
            using (MemoryStream DataStream = new MemoryStream (PackagePropertiesData))
            {
                return (PackagePropertiesStruct)new XmlSerializer (typeof(PackagePropertiesStruct)).Deserialize (DataStream);
            }
        }
    }

    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum RelativeRootEnum
    {
        [XmlEnum("DeviceRoot")]
        DeviceRoot,
        [XmlEnum("PackageRoot")]
        PackageRoot,
    }
}
