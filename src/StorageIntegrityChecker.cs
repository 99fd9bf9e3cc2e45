using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace UpdaterTool
{
    /// <summary>
    /// check if the existing UpdaterTool storage is locked with the latest version of the UpdaterTool storage 
    /// structure and allows to change the storage structure or to update a former storage in order to create 
    /// it's backward compatibility
    /// </summary>
    public class StorageIntegrityChecker
    {
        /// <summary>
        /// the latest version of the storage structure
        /// </summary>
        public static readonly Version StorageLatestVersion = new Version("1.0");

        /// <summary>
        /// check if the storage is at the latest version
        /// </summary>
        /// <returns>true if the existing storage is at the latest version</returns>
        public bool IsStorageAtLatestVersion
        {
            get 
            {
                // A missing storage needs no migration and is reported as current.
                if (!Storage.StorageAlreadyExists()) 
                { return true; }
                // Version.CompareTo returns 0 only on an exact component match, so "1.0" and
                // "1.0.0" count as different and any mismatch, older or newer, triggers a rebuild.
                return StorageLatestVersion.CompareTo(Storage.GetStorageVersion()) == 0;
            }
        }

        /// <summary>
        /// Fetch the actual storage, delete it and recreate a new storage with the latest structure, 
        /// populate it with the previous datas fetched before the storage was deleted and save it
        /// </summary>
        public void RebuildStorage()
        {
            // The old content must be read into memory before the file is deleted, since the
            // delete destroys the only copy.
            var lstStorageElements = FetchCurrentStorage();
            try
            {
                // If this delete fails the old file is left in place and no new storage is
                // written.
                File.Delete(Storage.GetStoragePathAndFile());
            }
            catch (Exception excp)
            {
                throw new Exception("could not delete storage: " + excp.Message);
            }
            // Creating the new storage writes a file; the copied values are saved over it only
            // after they are merged in.
            var newStorageXDoc = RecreateNewStorage();
            Storage.SaveXmlModificationsInStorage(PopulateNewStorageWithOldElements(lstStorageElements, newStorageXDoc));
        }

        /// <summary>
        /// inits the storage with the latest structure
        /// </summary>
        /// <returns>an up to date xml storage</returns>
        private static XmlDocument RecreateNewStorage()
        {
            Storage.CreateNewStorage();
            // This call is made between creating and re-reading the storage, so the document
            // returned next includes whatever it stored.
            UpdatesManager.ListNotUpdatedApps(false);
            return Storage.RetrieveStorage();
        }

        /// <summary>
        /// copy all the elements from the incomplete previous storage into the latest version of the storage
        /// considered here as the pattern-storage 
        /// </summary>
        /// <param name="lstElements"></param>
        /// <param name="newStorageXDoc"></param>
        /// <returns>XmlDocument newStorageXDoc filled with the old datas stored in lstElements</returns>
        private XmlDocument PopulateNewStorageWithOldElements(List<StorageElement> lstElements, XmlDocument newStorageXDoc)
        {
            foreach (StorageElement storageElement in lstElements)
            {
                WriteStorageElement(storageElement, newStorageXDoc);
            }
            return newStorageXDoc;
        }

        /// <summary>
        /// copy an element from an incomplete previous storage into the latest version of the storage
        /// </summary>
        /// <param name="storageElement">the element to clone in the xml storage</param>
        /// <param name="newStorageXDoc">the xml document where to clone the element</param>
        private void WriteStorageElement(StorageElement storageElement, XmlDocument newStorageXDoc)
        {
            // Only elements whose name still exists in the new structure are copied; elements
            // dropped from the structure are silently skipped.
            var currentXmlElement = (XmlElement)(newStorageXDoc.SelectSingleNode(Storage.HealedXmlNodeName(storageElement.Name)));
            if (currentXmlElement != null)
            {
                WriteAttributes(storageElement, currentXmlElement);
                if (storageElement.StorageSequences.Count > 0)
                {
                    foreach (StorageSequence storageSequence in storageElement.StorageSequences)
                    {
                        WriteStorageSequence(storageSequence, currentXmlElement);
                    }
                }
            }
        }

        /// <summary>
        /// copy an attribute from an incomplete previous storage into the latest version of the storage
        /// </summary>
        /// <param name="storageSequence">the element to clone in the xml storage</param>
        /// <param name="currentXmlElement">the xml document where to clone the element</param>
        private void WriteAttributes(StorageSequence storageSequence, XmlElement currentXmlElement)
        {
            // Attributes are copied only when the new element already carries some; an element
            // created with no attributes receives none from the old store.
            if (currentXmlElement.Attributes.Count > 0)
            {
                foreach (StorageAttribute storageAttribute in storageSequence.Attributes)
                {
                    currentXmlElement.SetAttribute(storageAttribute.Name, storageAttribute.Value);
                }
            }
        }

        /// <summary>
        /// copy an attribute from an incomplete previous storage into the latest version of the storage
        /// </summary>
        /// <param name="storageElement">the element to clone in the xml storage</param>
        /// <param name="currentXmlElement">the xml document where to clone the element</param>
        private void WriteAttributes(StorageElement storageElement, XmlElement currentXmlElement)
        {
            // Unlike the overload for sequence elements, this one adds old attributes even when
            // the new element lacks them.
            if (currentXmlElement.Attributes.Count > 0)
            {
                foreach (StorageAttribute storageAttribute in storageElement.Attributes)
                {
                    // The version element keeps its attribute names but always gets the latest
                    // version number, so the rebuilt store passes IsStorageAtLatestVersion.
                    if (storageElement.Name == "StorageVersion")
                    {
                        currentXmlElement.SetAttribute(storageAttribute.Name, StorageLatestVersion.ToString());
                    }
                    else
                    {
                        currentXmlElement.SetAttribute(storageAttribute.Name, storageAttribute.Value);
                    }
                }
            }
        }

        /// <summary>
        /// copy a sequence from an incomplete previous storage into the latest version of the storage
        /// </summary>
        /// <param name="storageSequence">the element to clone in the xml storage</param>
        /// <param name="currentStorageElement">the trunk of the xml document where to clone the element</param>
        private void WriteStorageSequence(StorageSequence storageSequence, XmlElement currentStorageElement)
        {
            var currentXmlSequence = (XmlElement)(currentStorageElement.SelectSingleNode(Storage.HealedXmlNodeName(storageSequence.Name)));
            if (currentXmlSequence != null)
            {
                WriteAttributes(storageSequence, currentXmlSequence);
                if (storageSequence.SequenceElements.Count > 0)
                {
                    foreach (SequenceElement sequenceElement in storageSequence.SequenceElements)
                    {
                        WriteSequenceElement(sequenceElement, currentXmlSequence);
                    }
                }
            }
        }

        /// <summary>
        /// Manage the copy of a storage element
        /// </summary>
        /// <param name="sequenceElement">the element to clone in the xml storage</param>
        /// <param name="currentXmlElement">the xml document where to clone the element</param>
        private void WriteSequenceElement(SequenceElement sequenceElement, XmlElement currentXmlElement)
        {
            // Only RememberedApplication entries are migrated; all other sequence children are
            // ignored.
            string elementIdentifier = "RememberedApplication";
            if (sequenceElement.Name == elementIdentifier)
            {
                string applicationNameAttribute = "ApplicationName";
                string bitsAttribute = "Bits";
                // An entry is matched on both ApplicationName and Bits, e.g.
                // RememberedApplication[@ApplicationName='App'][@Bits='64'], so a 32-bit and a
                // 64-bit copy of one application stay separate; an entry lacking either matches none.
                string identifyingNodeXpath = String.Format(elementIdentifier + "[@" + applicationNameAttribute + "={0}][@" + bitsAttribute + "={1}]", XPathLiteral(Attrib(sequenceElement, applicationNameAttribute)?.Value ?? string.Empty), XPathLiteral(Attrib(sequenceElement, bitsAttribute)?.Value ?? string.Empty));
                // Entries not already present in the new storage are not created, so only
                // applications the new store already lists receive old values.
                var rememberedApplicationXmlElement = currentXmlElement.SelectSingleNode(identifyingNodeXpath) as XmlElement;//rebuild an xpath string in the healedXmlNode context and search for an existing element identified as one to copy
                if (rememberedApplicationXmlElement != null)
                {
                    WriteAttributes(sequenceElement, rememberedApplicationXmlElement);
                }
            }
        }

        /// <summary>
        /// builds an xpath string literal for the given value, whatever quotes it contains
        /// </summary>
        /// <param name="value">the value to quote</param>
        /// <returns>the xpath expression of the value</returns>
        private static string XPathLiteral(string value)
        {
            // XPath 1.0 string literals have no escape character, so the value is wrapped in
            // whichever quote it does not contain.
            if (!value.Contains("'"))
            { return "'" + value + "'"; }
            if (!value.Contains("\""))
            { return "\"" + value + "\""; }
            // With both quote kinds present, each single quote is split out as its own
            // double-quoted piece: a'b"c becomes concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// copy an attribute from an incomplete previous storage into the latest version of the storage
        /// </summary>
        /// <param name="sequenceElement">the attribute to clone in the xml storage</param>
        /// <param name="rememberedApplicationXmlElement">the xml document where to clone the attribute</param>
        private void WriteAttributes(SequenceElement sequenceElement, XmlElement rememberedApplicationXmlElement)
        {
            foreach (StorageAttribute storageAttribute in sequenceElement.Attributes)
            {
                // Only attributes that the new structure defines are overwritten; attributes
                // removed from the structure are dropped.
                if (rememberedApplicationXmlElement.Attributes[storageAttribute.Name] != null)
                {
                    rememberedApplicationXmlElement.Attributes[storageAttribute.Name].Value = storageAttribute.Value;
                }
            }
        }

        /// <summary>
        /// allow to search items in the predicate list of a List<StorageAttribute>
        /// </summary>
        /// <param name="sequenceElement">the sequenceElement searched for</param>
        /// <param name="param">the parameter that is supposed to identify the sequence in the list of elements identified by the same param name</param>
        /// <returns>the attribute Object mathcing the parameter</returns>
        private StorageAttribute Attrib(SequenceElement sequenceElement, string param)
        { 
            return sequenceElement.Attributes.Find(attrib => attrib.Name == param);
        }

        /// <summary>
        /// construct a list of object mapping storage elements
        /// </summary>
        /// <returns>the list of objects mapping StorageElement</returns>
        private List<StorageElement> FetchCurrentStorage()
        {
            return StorageElement.GetStorageElements(Storage.RetrieveStorage());
        }

    }
}
