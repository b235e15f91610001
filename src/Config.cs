namespace Welririx.Core.ConfigurationNew
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Xml;
    using System.Collections.Generic;


    using Welririx.Core.ConfigurationNew.Conversion;


    /// <summary>
    /// This class is the central object for representing a configuration
    /// </summary>
    public abstract class Config : IEditableConfig, IOriginalConfig, IDisposable, IBaselineConfig
    {
        #region Private member variables

        /// <summary>
        /// The in-memory data structure for this config.  It represents the final merged version
        /// of this config's XML (including all change layers).
        /// </summary>
        private Element _RootElement;

        /// <summary>
        /// Whether this instance is writable
        /// </summary>
        private bool _IsWritable = false;

        /// <summary>
        /// Keeps track of all the changes to this config instance that haven't yet been saved
        /// </summary>
        private ChangeRecord _ChangeRecord = null;

        /// <summary>
        /// The config XML as constructed from the most derived change layer
        /// </summary>
        private XmlDocument _Document = null;

        /// <summary>
        /// The name of this config (e.g., "GIS.config")
        /// </summary>
        private string _ConfigName = null;

        /// <summary>
        /// If this is a writable clone, then this is the ReadOnly original from which the clone was cloned.
        /// </summary>
        private IOriginalConfig _Original = null;

        /// <summary>
        /// Our configuration context
        /// </summary>
        private ConfigContext _Context = null;

        /// <summary>
        /// The partial merge level that was used when the phyiscal files were read in
        /// </summary>
        private ChangeLevel _PartialLevel;

        /// <summary>
        /// We watch for file changes with this watcher (for read-only instances)
        /// </summary>
        private FileSystemWatcher _Watcher = null;

        /// <summary>
        /// Each time we detect a change in reloading the document, we bump this id.  It is
        /// used deciding if a writable clone is still up to date.
        /// </summary>
        private int _CloneId = 0;

        /// <summary>
        /// The change time of the last loaded file.
        /// </summary>
        private DateTime _LastChangedTime;

        /// <summary>
        /// Object used for locking purposes when accessing _CloneId
        /// </summary>
        private object _CloneIdLock = new object();
        #endregion

        /// <summary>
        /// This event is fired whenever we refresh our in-memory version based on a config change
        /// of an underlying config.
        /// </summary>
        public event FileSystemEventHandler FileRefresh;


        /// <summary>
        /// For internal use in constructing clones
        /// </summary>
        protected Config(ConfigContext context)
        {
            // Instances start read-only; only PrepareForEdit, called on a clone, turns writing on.
            _Context = context;
            _IsWritable = false;
        }


        /// <summary>
        /// Derived classes create the root element for the given tag name
        /// </summary>
        protected abstract Element CreateRootElement(string tagName);


        /// <summary>
        /// Derived classes return the tag name of the root element
        /// </summary>
        protected abstract string GetRootElementTagName();


        /// <summary>
        /// Derived classes return the name of the config
        /// </summary>
        protected abstract string GetConfigName();


        /// <summary>
        /// Derived classes create a new, empty instance of themselves
        /// </summary>
        protected abstract Config CreateNewInstance(ConfigContext context);


        ~Config()
        {
            this.CleanupResources();
        }


        public void Dispose()
        {
            this.CleanupResources();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// This is reached from both Dispose and the finalizer; the null check makes a second call
        /// harmless.
        /// </summary>
        private void CleanupResources()
        {
            if (_Watcher != null)
            {
                _Watcher.Dispose();
                _Watcher = null;
            }
        }


        /// <summary>
        /// Derived classes can override to do further initializations after loading from XML
        /// </summary>
        protected virtual void OnAfterLoadFromXml()
        {
        }


        /// <summary>
        /// This loads the configuration data from in-memory XML.
        /// </summary>
        private void LoadFromMergedXml(XmlDocument document)
        {
            // Every element child of the document becomes the root, so if there were several, the
            // last one wins.
            foreach (XmlNode rootNode in document.ChildNodes)
            {
                if (rootNode is XmlElement)
                {
                    XmlElement rootElement = (XmlElement)rootNode;
                    Element element = this.CreateRootElement(rootElement.Name);

                    element.LoadFromMergedXml(this, null, rootElement);

                    _RootElement = element;
                }
            }

            _Document = document;

            // Each reload bumps the id, which invalidates any writable clone taken from the
            // earlier content (see OnBeforeCloneSaved).
            _CloneId++;

            this.OnAfterLoadFromXml();
        }


        /// <summary>
        /// This loads the configuration data from the files and constructs the full data structure
        /// </summary>
        private void LoadFromXml(ChangeLevel partialMergeLevel)
        {
            DateTime timeStamp;
            XmlDocument document;

            // This ensures that only a single thread is trying to load
            //
            Monitor.Enter(this.GetType());

            try
            {
                document = MergerUtility.Merge(_Context, _ConfigName,
                    partialMergeLevel, out timeStamp);

                // When no files exist, a fresh document is built and loaded at once, regardless of
                // the timestamp check below.
                if (document == null)
                {
                    document = this.CreateInitial();
                    this.LoadFromMergedXml(document);
                }

                // Files are reloaded only if the merged timestamp is newer than the last load, so
                // an unchanged reload keeps the same root and clone id.
                if (timeStamp > _LastChangedTime)
                {
                    this.LoadFromMergedXml(document);
                }

                _LastChangedTime = timeStamp;

            }
            finally
            {
                Monitor.Exit(this.GetType());
            }
        }


        protected XmlDocument CreateInitialDoc()
        {
            XmlDocument newDoc = new XmlDocument();

            // Create initial and root nodes
            //
            newDoc.AppendChild(newDoc.CreateXmlDeclaration("1.0", null, null));

            // The root starts with nodeId 0 and nextNodeId 1, so the first node added later gets
            // id 1.
            XmlElement rootNode = newDoc.CreateElement(GetRootElementTagName());
            newDoc.AppendChild(rootNode);

            // Initialize node id's
            //
            rootNode.SetAttribute("nextNodeId", "1");
            rootNode.SetAttribute("nodeId", "0");

            return newDoc;
        }


        /// <summary>
        /// This constructs the XML for a config that doesn't yet exist
        /// </summary>
        private XmlDocument CreateInitial()
        {
            XmlDocument document = this.CreateInitialDoc();

            BaselineChangeCreator.ConvertTotalMergeToBaselineChange(document, _Context, _ConfigName);

            return document;
        }


        /// <summary>
        /// Enables all writing functionality
        /// </summary>
        private void PrepareForEdit(ChangeLevel changeLevel)
        {
            // The change record is created against _Document, so the document must already be
            // loaded before this runs, as CreateWritableClone does.
            _IsWritable = true;
            _ChangeRecord = new ChangeRecord(_Context, _Document, changeLevel, _ConfigName);
        }


        /// <summary>
        /// A cascaded delete of descendants is an implicit outcome of a node deletion.  We need to 
        /// handle this when writing out the XML, as well as when redoing the merge.
        /// </summary>
        private void IncidentalRemoveDescendants(Element element)
        {
            // Recursion is depth-first; each descendant is recorded as an incidental removal so
            // that writing and re-merging treat it as deleted together with its ancestor.
            foreach (Element child in element.ChildrenInternal)
            {
                _ChangeRecord.AddIncidentalDescendantRemoval(child.NodeId);

                // Recurse
                this.IncidentalRemoveDescendants(child);
            }
        }


        /// <summary>
        /// To be able to notify (in-memory) read-only instances when a physical file has changed, we use a file
        /// system watcher.  It will get set up whenever a read-only instance is loaded from physical files.
        /// </summary>
        private void InitializeFileChangeWatcher(ConfigContext context)
        {
            if (_Watcher == null)
            {
                // The directory watch covers every *.config file there, so a change to any config
                // in that directory reloads this one.
                _Watcher = new FileSystemWatcher(context.GetPhysicalDirectoryName(_ConfigName), "*.config");
                _Watcher.NotifyFilter = NotifyFilters.LastWrite;
                _Watcher.EnableRaisingEvents = true;

                // Add event handlers.
                _Watcher.Changed += new FileSystemEventHandler(OnPhysicalFilesChanged);
            }
        }


        /// <summary>
        /// This gets called when a physical config file is edited.  We need to refresh and also 
        /// propagate the change notification.
        /// </summary>
        private void OnPhysicalFilesChanged(object sender, FileSystemEventArgs e)
        {
            // File names containing "debug" are ignored, which keeps debug merge dumps (such as
            // those from CreateNewBaselineConfig) from triggering a reload loop.
            if (!e.Name.ToLower().Contains("debug"))
            {
                // This ensures that only a single thread is going to try to accomplish this work.
                // The clone-id lock comes first, in the order a save takes both, so a reload
                // cannot change the document and clone id while a clone is made or saved.
                //
                Monitor.Enter(CloneIdLock);
                Monitor.Enter(this.GetType());
                try
                {
                    // Make sure we wait long enough for the merger tool to get synced up
                    //
                    Thread.Sleep(1000);


                    // Load new version from updated physical config files
                    //
                    this.LoadFromXml( _PartialLevel );

                    // Send the notification
                    //
                    if (FileRefresh != null)
                    {
                        FileRefresh(this, e);
                    }
                }
                catch
                {
                }
                finally
                {
                    Monitor.Exit(this.GetType());
                    Monitor.Exit(CloneIdLock);
                }
            }
        }


        private void RemoveComments(XmlDocument doc)
        {
            XmlNodeList comments = doc.SelectNodes("/descendant::comment()");

            foreach (XmlComment comment in comments)
            {
                Console.WriteLine("Removing comment:\n\t{0}", comment.Value);
                comment.ParentNode.RemoveChild(comment);
            }
        }


        #region Accessors and mutators

        /// <summary>
        /// Derived classes need to have access to the root element (for accessing the data in the config)
        /// </summary>
        protected Element RootElement
        {
            get
            {
                return _RootElement;
            }
        }


        /// <summary>
        /// Derived classes need to have access to this for creating an editable clone
        /// </summary>
        protected Config CreateWritableClone(XmlDocument cloneDocument)
        {
            // Clones are made only from read-only originals, so each clone always has a read-only
            // _Original.
            if (_IsWritable)
                throw new InvalidOperationException("This is already a writable configuration");

            lock (CloneIdLock)
            {
                Config clone = this.CreateNewInstance(_Context);

                // The order matters: loading sets _Document, which PrepareForEdit needs; copying
                // _CloneId afterwards overwrites the increment made by the load, so the clone
                // matches its original.
                clone.LoadFromMergedXml(cloneDocument);
                clone._ConfigName = _ConfigName;
                clone.PrepareForEdit(_PartialLevel);
                clone._Original = this;
                clone._CloneId = _CloneId;
                clone._LastChangedTime = _LastChangedTime;

                return clone;
            }
        }


        /// <summary>
        /// Derived classes need to have access to this for creating an editable clone
        /// </summary>
        protected Config CreateWritableClone()
        {
            // Clone the entire document, under the same lock as the clone id it is paired with
            //
            lock (CloneIdLock)
            {
                XmlDocument cloneDocument = (XmlDocument)_Document.CloneNode(true);

                return this.CreateWritableClone(cloneDocument);
            }
        }


        // These are queued up in the changes list
        //
        internal long GenerateCopyNumber()
        {
            return _ChangeRecord.GetNextQualifiedNodeId();
        }
        #endregion


        #region Static methods

        /// <summary>
        /// The configuration system uses a single central factory method
        /// whereby all configurations are instantiated by reflection.
        /// </summary>
        internal static Config CreateFromPhysical(ConfigContext context, Type configType, ChangeLevel partialMergeLevel,
            params string[] additionalSpecifiers)
        {
            // Specifiers are forwarded to the constructor as parameters.  Use
            // reflection to instantiate
            //
            object[] args = new object[additionalSpecifiers.Length + 1];
            // The constructor is looked up as (ConfigContext, string, ...) with one string for
            // each specifier, for example two specifiers need a (ConfigContext, string, string)
            // constructor; if there is none, ci is null and Invoke throws NullReferenceException.
            args[0] = context;
            additionalSpecifiers.CopyTo(args, 1);

            Type[] types = new Type[args.Length];
            types[0] = typeof(ConfigContext);
            for (int i = 1; i < types.Length; ++i)
            {
                types[i] = typeof(string);
            }

            ConstructorInfo ci = configType.GetConstructor(types);
            Config loadedConfig = (Config)ci.Invoke(args);

            // The name must be set before LoadFromXml, which merges files by that name.
            loadedConfig._ConfigName = loadedConfig.GetConfigName();
            loadedConfig.LoadFromXml(partialMergeLevel);
            // _PartialLevel is assigned only after the first load, so that load uses the parameter
            // directly.
            loadedConfig._PartialLevel = partialMergeLevel;

            loadedConfig.InitializeFileChangeWatcher(context);

            return loadedConfig;
        }
        #endregion

        #region IEditableConfig Members
        public void Save(string comments)
        {
            // This actually will only affect edited instance
            //
            if (_IsWritable)
            {
                // Changes are actually written to the original, which must be synch'ed up with us
                //
                lock (_Original.CloneIdLock)
                {
                    // Throws an exception if we are not synched up
                    _Original.OnBeforeCloneSaved(_CloneId);

                    lock (this.GetType())
                    {
                        _ChangeRecord.Save(comments);
                    }

                    // The original reloads from disk and its id becomes our id + 1; copying it
                    // back means the next save from this clone still passes the version check.
                    _Original.OnAfterCloneSaved(_CloneId);

                    // Update our own copy of it
                    _CloneId = _Original.CloneId;
                }
            }
        }


        public void SaveAndCombineChanges(string comments)
        {
            // This actually will only affect edited instance
            //
            if (_IsWritable)
            {
                // Changes are actually written to the original, which must be synch'ed up with us
                //
                lock (_Original.CloneIdLock)
                {
                    // Throws an exception if we are not synched up
                    _Original.OnBeforeCloneSaved(_CloneId);


                    lock (this.GetType())
                    {
                        // The existing change log is kept as a backup; its steps and the pending
                        // ones are combined into a single CHANGE in a fresh file.
                        _ChangeRecord.RenameAsBackup();
                        _ChangeRecord.Save(comments);
                    }


                    _Original.OnAfterCloneSaved(_CloneId);

                    // Update our own copy of it
                    _CloneId = _Original.CloneId;
                }
            }
        }


        public bool IsWritable
        {
            get { return _IsWritable; }
        }


        public bool IsDirty
        {
            get
            {
                // We never have to save a readonly instance
                //
                if (!_IsWritable)
                    return false;


                return _ChangeRecord.IsDirty;
            }
        }


        // The idea here is that we are going to create an orphaned node
        //
        internal XmlElement CreateNewXmlElement(string tagName)
        {
            // The element is created by the current document but not attached; the caller decides
            // where it goes.
            return _Document.CreateElement(tagName);
        }


        // These are queued up in the changes list
        //
        internal long GetNewNodeId()
        {
            return _ChangeRecord.GetNextQualifiedNodeId();
        }


        internal void OnBeforeRemoveElement(Element parent, Element child)
        {
            // When we remove a child node, we can learn all there is to know
            // about how the document changed, and apply it to the _Record and
            // _Document.
            //
            _ChangeRecord.AddChange(new ConfigRemoveNode(child.NodeId));
            this.IncidentalRemoveDescendants(child);
        }


        internal void OnAfterAddElement(Element parentElement, Element child)
        {
            // When we add a child node, we can learn all there is to know
            // about how the document changed, and apply it to the _Record and
            // _Document.
            //
            _ChangeRecord.AddChange(new ConfigAddChildNode(parentElement.NodeId,
                child.NodeId, child.TagName));
        }


        internal void OnAfterSetAttribute(Element configElement, string attributeName,
            string attributeValue)
        {
            // When we set an attribute, we can learn all there is to know
            // about how the document changed, and apply it to the _Record
            // amd _Document.
            //
            _ChangeRecord.AddChange(new ConfigSetAttribute(configElement.NodeId,
                attributeName, attributeValue));
        }


        internal void OnBeforeRemoveAttribute(Element configElement, string attributeName)
        {
            // When we remove an attribute, we can learn all there is to know
            // about how the document changed, and apply it to the _Record
            // amd _Document.
            //
            _ChangeRecord.AddChange(new ConfigRemoveAttribute(configElement.NodeId,
                attributeName));
        }


        internal void OnAfterCopyElement(Element copiedElement, Element copyNewParent, long copyNumber)
        {
            _ChangeRecord.AddChange(new ConfigCopyNode(copiedElement.NodeId,
                copyNewParent.NodeId, copyNumber));
        }
        #endregion

        #region IEditableConfig Members
        IEditableElement IEditableConfig.RootElement
        {
            get { return _RootElement; }
        }


        string IEditableConfig.PrettyName
        {
            get { return _ConfigName; }
        }


        IEditableConfig IEditableConfig.CreateWritableClone()
        {
            return this.CreateWritableClone();
        }
        #endregion

        #region IOriginalConfig Members
        string IOriginalConfig.ConfigName
        {
            get { return _ConfigName; }
        }


        XmlDocument IOriginalConfig.Document
        {
            get { return _Document; }
        }


        void IOriginalConfig.OnBeforeCloneSaved(int cloneId)
        {
            // A mismatch means the original reloaded after this clone was taken, so saving would
            // overwrite newer content.
            if (cloneId != _CloneId)
                throw new Exception(
                    string.Format(LocalizedStringWrapper.Error_OldCopyEdited));
        }


        void IOriginalConfig.OnAfterCloneSaved(int cloneId)
        {
            // Clearing both fields and the last load time makes LoadFromXml start from a clean
            // state and rebuild the root, even when the merged timestamp is not newer.
            _Document = null;
            _RootElement = null;
            _LastChangedTime = DateTime.MinValue;
            this.LoadFromXml(_PartialLevel);
            _CloneId = cloneId + 1;
        }


        public void CreateNewBaselineConfig()
        {
            // The pre-baseline snapshot is best effort; any failure writing it is ignored.
            try
            {
                String debugName = _Context.CreateDebugMergeFileName(_ConfigName);
                Utilities.EnsureWritable( debugName, false );
                _Document.Save(debugName + "_prebaselinechange");
            }
            catch (Exception) {}


            // Remove any comments.  They just create an annoying noise when we are trying to perform manual
            // merges.
            //
            RemoveComments(_Document);


            BaselineChangeCreator.ConvertTotalMergeToBaselineChange(_Document, _Context, _ConfigName);


            IList<ChangeLevel> levels = ChangeLevelUtilities.GetChangeLevels();
            foreach (ChangeLevel level in levels)
            {
                // The first (lowest) level is skipped, and every level up to _PartialLevel creates
                // a file.
                if ((level <= _PartialLevel) && (level > levels[0]))
                {
                    // Create a more junior change log now
                    //
                    String changeLogFilename = _Context.CreateChangeLogFilename(_ConfigName, level);
                    XmlDocument junior = CreateInitialDoc();
                    junior.Save(changeLogFilename);
                }
            }
        }


        object CloneIdLock
        {
            get { return _CloneIdLock; }
        }
        object IOriginalConfig.CloneIdLock
        {
            get { return CloneIdLock; }
        }

        int IOriginalConfig.CloneId
        {
            get { return _CloneId; }
        }
        #endregion

    }
}
