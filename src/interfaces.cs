/*
 * Declares the contracts for editing configuration. A config exposes an editable root element,
 * saves with a comment, reports whether it is dirty and creates writable clones. Elements can be
 * navigated, given attributes, reordered, copied and filled from XML. Further interfaces map child
 * tags to types and list config names with their menu paths. The original config exposes its
 * document and receives callbacks before and after a clone is saved.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace Welririx.Core.ConfigurationNew
{
    public interface IBaselineConfig
    {
        void CreateNewBaselineConfig();
    }

    public interface IChildElementTypeInfo
    {
        Type GetChildElementType(string tagName);
    }

    public interface IConfigurationInfo
    {
        string[] GetAdditionalSpecifiers(string configName);
        IEnumerable<string> GetAllConfigNames();
        Type GetConfigurationClass(string configName);
        IList<string> GetMenuPath(string configName);
    }

    public interface IEditableConfig
    {
        IEditableElement RootElement
        {
            get;
        }
        void Save(string comment);
        void SaveAndCombineChanges(string comment);
        string PrettyName
        {
            get;
        }
        IEditableConfig CreateWritableClone();
        bool IsDirty
        {
            get;
        }

    }

    public interface IEditableElement : IChildElementTypeInfo
    {
        IEnumerable<string> GetIdentifiers();
        string CopyToXml();
        /// <summary>
        /// CopyFromXmlOptions is a Flags enum, so DeepCopy and AllowMerge may be passed together,
        /// and None is zero.
        /// </summary>
        void CopyFromXml(XmlElement childXmlElement, CopyFromXmlOptions options);
        IEditableElement FindChildElement(string tagName, Dictionary<string, string> attributes);

        string DisplayName
        {
            get;
        }
        
        IEnumerable<IEditableElement> Children
        {
            get;
        }
        
        string TagName
        {
            get;
        }
        IEnumerable<string> GetCurrentAttributeNames();
        string GetAttributeValue(string attributeName);
        IEditableElement Parent
        {
            get;
        }
        void RemoveChild(IEditableElement child);
        IEditableElement AppendNewChild(string tagName);
        IEditableElement CopyAndAdd(IEditableElement elementToCopy);
        string SetAttribute(string name, object value);
        void RemoveAttribute(string name);
        bool HasAttribute(string name);
        IList<string> GetPossibleNewChildTagNames();
        string OuterXml
        {
            get;
        }
        /// <summary>
        /// MoveChild is called on the parent with a target index, while GetChildIndex takes no
        /// argument and reports on the element it is called on.
        /// </summary>
        void MoveChild(IEditableElement child, int newIndex);
        int GetChildIndex();
        bool AreChildrenOrdered
        {
            get;
        }
        IDictionary<string, ConfigurationEditorAttributeAttribute> GetEditableAttributes();
    }

    public interface IOriginalConfig
    {
        string ConfigName
        {
            get;
        }
        XmlDocument Document
        {
            get;
        }
        /// <summary>
        /// The clone is identified here by an int, the same type as the CloneId property below.
        /// </summary>
        void OnBeforeCloneSaved(int cloneId);
        void OnAfterCloneSaved(int cloneId);
        object CloneIdLock
        {
            get;
        }
        int CloneId
        {
            get;
        }

    }
}
