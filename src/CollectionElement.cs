namespace Welririx.Core.ConfigurationNew
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;


    /// <summary>
    /// This is a special type of element that holds an ordered collection
    /// of children of type T.
    /// </summary>
    public abstract class CollectionElement<T> : Element, IEditableElement, IChildElementTypeInfo, IListSource
        where T : Element, new()
    {
        /// <summary>
        /// Derived classes call this to append a new child to the end of the list
        /// </summary>
        protected T AppendNewChild()
        {
            // The cast cannot fail for a tag produced by CreateChildElement, because that override
            // only ever builds a T for ChildTagName.
            return (T)base.AppendNewChild( this.ChildTagName );
        }


        /// <summary>
        /// Returns the name of tags that correspond to the child type T
        /// </summary>
        protected abstract string ChildTagName { get; }

        /// <summary>
        /// An enumeration of all children as type T
        /// </summary>
        protected IEnumerable<T> TypedChildren
        {
            get
            {
                // The cast in this foreach is unchecked until iteration, so a child of another
                // type would throw InvalidCastException here rather than when it was added.
                foreach (T child in this.Children)
                {
                    yield return child;
                }
            }
        }


        protected new T GetChild(int index)
        {
            return (T)base.GetChild(index);
        }


        protected new int ChildCount
        {
            get { return base.ChildCount; }
        }


        /// <summary>
        /// Sealed so that every child is a T; any other tag name in the XML makes loading throw
        /// instead of being silently skipped.
        /// </summary>
        protected sealed override Element CreateChildElement(string tagName)
        {
            if (tagName == this.ChildTagName)
            {
                return new T();
            }
            else
            {
                throw new Exception(string.Format(LocalizedStringWrapper.Error_ForbiddenTagName, tagName));
            }
        }


        /// <summary>
        /// Only one tag name is ever offered, which keeps editors from adding anything but T
        /// children.
        /// </summary>
        protected sealed override IList<string> GetPossibleNewChildTagNames()
        {
            return new string[] { this.ChildTagName };
        }


        public override bool AreChildrenOrdered
        {
            get { return true; }
        }


        bool IListSource.ContainsListCollection
        {
            get { return true; }
        }


        IList IListSource.GetList()
        {
            // The list is a snapshot copy, so binding consumers see the children at the time of
            // the call, and later adds or removes are not reflected.
            return new List<Element>(this.Children);
        }
    }
}
