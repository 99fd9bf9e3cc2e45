using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace UpdaterTool
{
    /// <summary>
    /// Snapshot of one direct child of the UpdaterTool root: its attributes and its child
    /// sequences.
    /// </summary>
    public class StorageElement
    {
        public string Name { get; set; }
        public List<StorageAttribute> Attributes { get; set; }
        public List<StorageSequence> StorageSequences { get; set; }

        public StorageElement(string name, XmlNode xDoc)
        {
            Name = name;
            Attributes = new List<StorageAttribute>();
            StorageSequences = StorageSequence.GetStorageSequences(name, xDoc);
        }

        //construct a list of object mapping storage elements
        internal static List<StorageElement> GetStorageElements(XmlDocument xDocStorage)
        {
            List<StorageElement> lstStorageElements = new List<StorageElement>();
            // Throws if the document has no UpdaterTool node, since SelectSingleNode returns null.
            XmlNodeList childNodes = xDocStorage.SelectSingleNode("//UpdaterTool").ChildNodes;
            // Comments and text between the elements are not storage elements.
            foreach (XmlNode storageElement in childNodes.OfType<XmlElement>())
            {
                // Sequences are looked up from the element itself, which comes first in its own
                // descendant-or-self axis, so another element of the same name is not taken for it.
                var tmpStorageElement = new StorageElement(storageElement.Name, storageElement);
                foreach (XmlAttribute attr in storageElement.Attributes)
                {
                    var tmpAttribute = new StorageAttribute();
                    tmpAttribute.Name = attr.Name;
                    tmpAttribute.Value = attr.Value;
                    tmpStorageElement.Attributes.Add(tmpAttribute);
                }
                //enum all the child nodes of the node "UpdaterTool"
                //put each child node into a StorageElement object instance
                //give each StorageElement the list of it's 1 layer deep attributes
                //give each StorageElement the list of it's StorageSequence object (that wraps second layer deep properties and = first layer depp childDoc Nodes)
                lstStorageElements.Add(tmpStorageElement);
            }
            return lstStorageElements;
        }
    }

    /// <summary>
    /// Snapshot of a second-level node with its attributes and child elements.
    /// </summary>
    public class StorageSequence
    {
        public string Name { get; set; }
        public List<StorageAttribute> Attributes { get; set; }
        public List<SequenceElement> SequenceElements { get; set; }

        public StorageSequence(string name, XmlNode xDoc)
        {
            Name = name;
            Attributes = new List<StorageAttribute>();
            SequenceElements = SequenceElement.GetSequenceElements(name, xDoc);
        }

        internal static List<StorageSequence> GetStorageSequences(string name, XmlNode xDoc)
        {
            List<StorageSequence> lstStorageSequences = new List<StorageSequence>();
            XmlNode currentStorageElementNode = xDoc.SelectSingleNode(Storage.HealedXmlNodeName(name)); // search for the current child node from xDoc
            if (currentStorageElementNode.ChildNodes.Count > 0) // if the element contains sequences
            {
                foreach (XmlNode storageSequence in currentStorageElementNode.ChildNodes.OfType<XmlElement>())// for each sequence; text and comments are none
                {
                    var tmpStorageSequence = new StorageSequence(storageSequence.Name, storageSequence);
                    foreach (XmlAttribute attr in storageSequence.Attributes)
                    {
                        var tmpAttribute = new StorageAttribute();
                        tmpAttribute.Name = attr.Name;
                        tmpAttribute.Value = attr.Value;
                        tmpStorageSequence.Attributes.Add(tmpAttribute);
                    }
                    lstStorageSequences.Add(tmpStorageSequence);
                }
            }
            return lstStorageSequences;
        }
    }

    /// <summary>
    /// Leaf entry of a sequence; only its name and attributes are kept, deeper children are not.
    /// </summary>
    public class SequenceElement
    {
        public string Name { get; set; }
        public List<StorageAttribute> Attributes { get; set; }

        public SequenceElement(string name)
        {
            Name = name;
            Attributes = new List<StorageAttribute>();
        }

        internal static List<SequenceElement> GetSequenceElements(string name, XmlNode xDoc)
        {
            List<SequenceElement> lstSequenceElements = new List<SequenceElement>();
            // Same lookup from the sequence node itself as for sequences.
            XmlNode currentStorageSequenceNode = xDoc.SelectSingleNode(Storage.HealedXmlNodeName(name)); // search for the current sequence node from xDoc
            if (currentStorageSequenceNode.ChildNodes.Count > 0) // if the element contains sequences elements
            {
                foreach (XmlNode sequenceElement in currentStorageSequenceNode.ChildNodes.OfType<XmlElement>())// for each sequence element; text and comments are none
                {
                    var tmpSequenceElement = new SequenceElement(sequenceElement.Name);
                    foreach (XmlAttribute attr in sequenceElement.Attributes)
                    {
                        var tmpAttribute = new StorageAttribute();
                        tmpAttribute.Name = attr.Name;
                        tmpAttribute.Value = attr.Value;
                        tmpSequenceElement.Attributes.Add(tmpAttribute);
                    }
                    lstSequenceElements.Add(tmpSequenceElement);
                }
            }
            return lstSequenceElements;
        }
    }

    public class StorageAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
