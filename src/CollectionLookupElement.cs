namespace Welririx.Core.ConfigurationNew
{
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// This is a special type of collection element whose collection of children
    /// can be looked up by a key.  Derived classes must define which
    /// attribute is to be considered the key.
    /// </summary>
    public abstract class CollectionLookupElement<T> : CollectionElement<T>
        where T : Element, new()
    {
        /// <summary>
        /// Returns the name of the attribute we are going to use for lookups, such as "name"
        /// </summary>
        protected abstract string LookupKeyAttributeName { get; }

        /// <summary>
        /// Returns a collection using the value of the lookup attribute as the key
        /// </summary>
        private readonly IDictionary<string, T> _Lookup;


        /// <summary>
        /// IsLookupCaseSensitive is virtual and is called from the base constructor, so an override
        /// runs before the derived constructor body and must not depend on derived fields.
        /// </summary>
        protected CollectionLookupElement()
        {
            // Initialize lookup dictionary
            //
            if (this.IsLookupCaseSensitive())
            {
                _Lookup = new Dictionary<string, T>();
            }
            else
            {
                _Lookup = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            }
        }


        protected T LookupChild(string attributeValue)
        {
            T child;
            // An unknown key returns null rather than throwing; a null key would throw
            // ArgumentNullException from the dictionary.
            if (_Lookup.TryGetValue(attributeValue, out child))
                return child;
            else
                return null;
        }


        protected virtual bool IsLookupCaseSensitive() { return false; }


        /// <summary>
        /// The lookup is filled only after loading, so children without the key attribute stay
        /// unindexed; when keys are duplicated the first child in document order wins.
        /// </summary>
        protected override void OnAfterLoadFromXml()
        {
            string lookupKeyAttributeName = this.LookupKeyAttributeName;

            foreach (T child in this.TypedChildren)
            {
                string attributeValue = child.GetAttributeValue(lookupKeyAttributeName);
                if ((attributeValue != null) && (!_Lookup.ContainsKey(attributeValue)))
                {
                    _Lookup[attributeValue] = child;
                }
            }

            base.OnAfterLoadFromXml();
        }


        protected override void OnAfterRemoveChild(Element child)
        {
            // Only the key is removed, and only if it maps to this child, so if a later duplicate
            // shared this key it is not promoted into the lookup.
            string attributeValue = child.GetAttributeValue(this.LookupKeyAttributeName);

            if ((attributeValue != null) && object.ReferenceEquals(this.LookupChild(attributeValue), child))
            {
                _Lookup.Remove(attributeValue);
            }

            base.OnAfterRemoveChild(child);
        }


        protected override bool OnBeforeChildSetAttribute(Element child, string attributeName,
            string attributeValue, string currentValue)
        {
            // This runs before the attribute changes, so a clash with another child's key aborts
            // the set and leaves both the element and the lookup unchanged. Setting a child's key
            // to its own current value is allowed.
            if ((attributeName == this.LookupKeyAttributeName) &&
                (attributeValue != null) && (_Lookup.ContainsKey(attributeValue)))
            {
                Element existingElement = _Lookup[attributeValue];
                if ((existingElement != null) && !object.ReferenceEquals(existingElement, child))
                {
                    throw new Exception(
                        string.Format(LocalizedStringWrapper.Error_DuplicateLookupKey, attributeName, attributeValue));
                }
            }

            return base.OnBeforeChildSetAttribute(child, attributeName, attributeValue, currentValue);
        }


        protected override void OnAfterChildSetAttribute(Element child, string attributeName,
            string attributeValue, string formerValue)
        {
            if (attributeName == this.LookupKeyAttributeName)
            {
                // The old key is dropped, if it maps to this child, before the new one is added;
                // renaming "a" to "b" leaves only "b" mapping to the child.
                if ((formerValue != null) && object.ReferenceEquals(this.LookupChild(formerValue), child))
                {
                    _Lookup.Remove(formerValue);
                }

                if (attributeValue != null)
                {
                    _Lookup[attributeValue] = (T)child;
                }
            }

            base.OnAfterChildSetAttribute(child, attributeName, attributeValue, formerValue);
        }


        /// <summary>
        /// Lookup collections report their children as unordered, overriding the ordered default in
        /// CollectionElement.
        /// </summary>
        public override bool AreChildrenOrdered
        {
            get { return false; }
        }
    }
}
