/*
 * Keeps a tag-name index of an element's children so that existing children can be found directly
 * and only acceptable tags not yet present are offered as new children. The index is updated
 * through the base class's after-add and after-remove hooks and refilled from Children after an
 * XML load.
 */
using System.Collections.Generic;
using System.Linq;


namespace Welririx.Core.ConfigurationNew
{
    public abstract class StaticCollectionElement : Element
    {
        readonly IDictionary<string, Element> _ChildLookup;


        protected abstract IEnumerable<string> GetAllAcceptableChildTagNames();


        protected StaticCollectionElement()
        {
            _ChildLookup = new Dictionary<string, Element>();
        }


        private void RegisterAddedChildElement(Element child)
        {
            // Indexer assignment means a second child with the same tag replaces the first in the
            // lookup instead of throwing.
            _ChildLookup[child.TagName] = child;
        }


        private void RegisterRemovedChildElement(Element childElement)
        {
            // Removal is by tag name, so whatever entry holds that tag is dropped.
            _ChildLookup.Remove(childElement.TagName);
        }


        protected Element LookupChild(string tagName)
        {
            Element element;
            // When no child has that tag, TryGetValue leaves element null, so callers receive
            // null.
            _ChildLookup.TryGetValue(tagName, out element);
            return element;
        }


        protected override void OnAfterAddChild(Element child)
        {
            RegisterAddedChildElement(child);
            base.OnAfterAddChild(child);
        }


        protected override void OnAfterLoadFromXml()
        {
            foreach (var child in Children)
            {
                RegisterAddedChildElement(child);
            }
            base.OnAfterLoadFromXml();
        }


        protected override void OnAfterRemoveChild(Element child)
        {
            RegisterRemovedChildElement(child);
            base.OnAfterRemoveChild(child);
        }


        protected sealed override IList<string> GetPossibleNewChildTagNames()
        {
            IList<string> possibleChildTagNames = new List<string>();
            foreach (var tagName in GetAllAcceptableChildTagNames())
            {
                // A tag already held by a child is left out, so each acceptable tag is offered
                // only while absent.
                if (!_ChildLookup.Keys.Contains(tagName))
                {
                    possibleChildTagNames.Add(tagName);
                }
            }
            return possibleChildTagNames;
        }
    }
}
