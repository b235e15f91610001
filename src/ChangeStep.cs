/*
 * Models one configuration edit per object, with each edit keyed by a node id. Each concrete step
 * writes itself as one XML element: COPY, CREATE, ADD, DEL, SET or RMV. The meaning of the shared
 * node id depends on the step. For adds and copies it is the parent, for a root creation it is -1,
 * and for deletes and attribute changes it is the node that is edited. Steps are immutable once
 * built.
 */
using System.Xml;
using Welririx.Core.ConfigurationNew;


namespace Welririx.Core.ConfigurationNew
{
    internal abstract class ChangeStep
    {
        /// <summary>
        /// Always written as the "nodeId" attribute, so readers must read it according to the
        /// element type.
        /// </summary>
        protected readonly long _NodeId;

        internal long NodeId
        {
            get { return _NodeId; }
        }

        /// <summary>
        /// Writes exactly one complete element to the writer. The caller creates, orders and closes
        /// the writer.
        /// </summary>
        internal abstract void ToXml(XmlWriter writer);

        protected ChangeStep(long nodeId)
        {
            _NodeId = nodeId;
        }
    }

    internal class ConfigCopyNode : ChangeStep
    {
        protected readonly long _CopiedNodeId;
        protected readonly long _CopyNumber;

        /// <summary>
        /// The new parent goes to the base class, so NodeId and NewParentNodeId return the same
        /// value.
        /// </summary>
        internal ConfigCopyNode(long copiedNodeId, long newParentNodeId, long copyNumber)
            : base(newParentNodeId)
        {
            _CopiedNodeId = copiedNodeId;
            _CopyNumber = copyNumber;

        }

        internal long CopiedNodeId
        {
            get { return _CopiedNodeId; }
        }

        internal long NewParentNodeId
        {
            get { return _NodeId; }
        }

        internal long CopyNumber
        {
            get { return _CopyNumber; }
        }

        internal override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("COPY");

            writer.WriteAttributeString("nodeId", _NodeId.ToString());
            writer.WriteAttributeString("copiedNodeId", _CopiedNodeId.ToString());
            writer.WriteAttributeString("copyNumber", _CopyNumber.ToString());

            writer.WriteEndElement();
        }
    }

    internal abstract class ConfigAddNode : ChangeStep
    {
        /// <summary>
        /// The node being created, which is kept separate from NodeId because NodeId holds the
        /// parent.
        /// </summary>
        protected readonly long _NewNodeId;
        protected readonly string _TagName;

        internal ConfigAddNode(long parentNodeId, long newNodeId, string tagname)
            : base(parentNodeId)
        {
            _NewNodeId = newNodeId;
            _TagName = tagname;
        }

        internal long NewNodeId
        {
            get { return _NewNodeId; }
        }

        internal string TagName
        {
            get { return _TagName; }
        }
    }

    internal class ConfigCreateRoot : ConfigAddNode
    {
        internal override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("CREATE");

            writer.WriteAttributeString("nodeId", _NodeId.ToString());
            writer.WriteAttributeString("rootNodeId", _NewNodeId.ToString());
            writer.WriteAttributeString("tagName", _TagName);

            writer.WriteEndElement();
        }

        /// <summary>
        /// A root has no parent, so -1 is used in its place. For example, new ConfigCreateRoot(5,
        /// "config") writes &lt;CREATE nodeId="-1" rootNodeId="5" tagName="config" /&gt;.
        /// </summary>
        internal ConfigCreateRoot(long nodeId, string tagName) : base(-1, nodeId, tagName)
        {
        }
    }

    internal class ConfigAddChildNode : ConfigAddNode
    {
        internal ConfigAddChildNode(long parentNodeId, long newNodeId, string tagname) : base (parentNodeId, newNodeId, tagname)
        {
        }

        /// <summary>
        /// Written as ADD: nodeId is the parent and childNodeId is the new element.
        /// </summary>
        internal override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("ADD");

            writer.WriteAttributeString("nodeId", _NodeId.ToString());
            writer.WriteAttributeString("childNodeId", _NewNodeId.ToString());
            writer.WriteAttributeString("tagName", _TagName);

            writer.WriteEndElement();
        }
    }

    internal class ConfigRemoveNode : ChangeStep
    {
        internal ConfigRemoveNode(long nodeId) : base(nodeId)
        {
        }

        /// <summary>
        /// A DEL carries only the node id; any handling of the node's descendants is left to the
        /// code that consumes the step.
        /// </summary>
        internal override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("DEL");

            writer.WriteAttributeString("nodeId", _NodeId.ToString());

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Shared base for SET and RMV, pairing a node with an attribute name so steps can be matched
    /// on both.
    /// </summary>
    internal abstract class ConfigChangeAttribute : ChangeStep
    {
        protected readonly string _AttributeName;

        internal string AttributeName
        {
            get { return _AttributeName; }
        }

        protected ConfigChangeAttribute(long nodeId, string attributeName)
            : base(nodeId)
        {
            _AttributeName = attributeName;
        }
    }

    internal class ConfigSetAttribute : ConfigChangeAttribute
    {
        private readonly string _AttributeValue;

        internal ConfigSetAttribute(long nodeId, string attributeName, string attributeValue)
            : base(nodeId, attributeName)
        {
            _AttributeValue = attributeValue;
        }

        internal string AttributeValue
        {
            get { return _AttributeValue; }
        }

        internal override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("SET");

            writer.WriteAttributeString("nodeId", _NodeId.ToString());
            writer.WriteAttributeString("name", _AttributeName);
            // WriteAttributeString escapes the value, so quotes and angle brackets in it stay
            // valid XML.
            writer.WriteAttributeString("value", _AttributeValue);

            writer.WriteEndElement();
        }
    }

    internal class ConfigRemoveAttribute : ConfigChangeAttribute
    {
        internal ConfigRemoveAttribute(long nodeId, string attributeName) : base(nodeId, attributeName)
        {
        }

        /// <summary>
        /// RMV records only the node and the attribute name, because removing an attribute needs no
        /// value.
        /// </summary>
        internal override void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("RMV");

            writer.WriteAttributeString("nodeId", _NodeId.ToString());
            writer.WriteAttributeString("name", _AttributeName);

            writer.WriteEndElement();
        }
    }
}
