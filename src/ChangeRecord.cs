using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Xml;
using Welririx.Core.ConfigurationNew;

namespace Welririx.Core.ConfigurationNew
{
    /// <summary>
    /// Collects unsaved change steps for one configuration at one change level. It drops steps that
    /// later ones make pointless, and appends the rest to that level's change log as a single
    /// CHANGE.
    /// </summary>
    internal class ChangeRecord
    {
        readonly IList<ChangeStep> _ChangeList;
        long _NextQualifiedNodeId;
        readonly ChangeLevel _ChangeLevel;
        readonly XmlDocument _Document;
        readonly String _ConfigName;
        readonly ConfigContext _Context;
        string _CombinedSteps = String.Empty;

        internal ChangeRecord(ConfigContext context, XmlDocument document, ChangeLevel changeLevel, string configName)
        {
            _Context = context;
            _ChangeLevel = changeLevel;
            XmlElement configuration = (XmlElement)document.SelectSingleNode("/child::*");
            string nextNodeId = configuration.GetAttribute("nextNodeId");
            // Node ids handed out here are qualified with the change level. This keeps new ids
            // separate from those created at other levels.
            _NextQualifiedNodeId = Utilities.QualifyNodeId(changeLevel, Int64.Parse(nextNodeId));
            _Document = document;
            _ChangeList = new List<ChangeStep>();
            _ConfigName = configName;
        }

        #region Operations

        /// <summary>
        /// Post-increment: the current value is returned, and the counter moves on for the next new
        /// node.
        /// </summary>
        internal long GetNextQualifiedNodeId()
        {
            return _NextQualifiedNodeId++;
        }

        internal void AddChange(ChangeStep change)
        {
            _ChangeList.Add(change);
            CleanUpAfter(change);
        }

        /// <summary>
        /// Used when a descendant goes away with its removed ancestor. Only pending edits are
        /// cleaned up; no DEL step is recorded for the descendant.
        /// </summary>
        internal void AddIncidentalDescendantRemoval(long descendantNodeId)
        {
            CleanUpAfterDelete(descendantNodeId);
        }

        internal bool IsDirty
        {
            get { return (_ChangeList.Count > 0); }
        }

        /// <summary>
        /// Puts all changes into an XmlDocument, and resets the ChangeRecord for future unsaved changes.
        /// </summary>
        /// <param name="comment">The comment to record in the Change Log</param>
        internal DateTime Save(string comment)
        {
            XmlElement configuration = (XmlElement)_Document.SelectSingleNode("/child::*");
            // The counter is stored back unqualified, so the next ChangeRecord can qualify it
            // again in its constructor.
            configuration.SetAttribute("nextNodeId", Utilities.GetUnqualifiedNodeId(_NextQualifiedNodeId).ToString());

            DateTime modified = SaveChangeLog(comment);
            // Pending changes are cleared once the log is written, whatever the file time says:
            // a coarse or lagging file clock must not make a later save write them again.
            _ChangeList.Clear();
            _CombinedSteps = String.Empty;
            return modified;
        }

        internal void RenameAsBackup()
        {
            var fileName = _Context.CreateChangeLogFilename(_ConfigName, _ChangeLevel);
            FileInfo changeLogFileInfo = new FileInfo(fileName);

            if (changeLogFileInfo.Exists)
            {
                string rawFileName = Path.GetFileNameWithoutExtension(changeLogFileInfo.FullName);
                // The millisecond timestamp keeps repeated backups from colliding on the same
                // name.
                string newFileName = string.Format("{0}_Backup_{1}.config", rawFileName, DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                File.Copy(changeLogFileInfo.FullName, Path.Combine(changeLogFileInfo.DirectoryName, newFileName));
                // The old steps, in file order, go ahead of the pending ones in the next save.
                XmlDocument oldLog = new XmlDocument();
                oldLog.XmlResolver = null;
                oldLog.Load(changeLogFileInfo.FullName);
                foreach (XmlNode oldChange in oldLog.SelectNodes("/*/CHANGE"))
                    _CombinedSteps += oldChange.InnerXml;
                File.Delete(changeLogFileInfo.FullName);
            }
        }
        
        /// <summary>
        /// Converts all changes to XML and adds them to the Change Log.
        /// </summary>
        /// <param name="comment">The comment to record in the Change Log</param>
        /// <returns>The modified-on date/time for the file (to avoid re-reads)</returns>
        private DateTime SaveChangeLog(string comment)
        {
            _Context.AssertIsProperlyLocalized(_ChangeLevel);

            // create the target strings
            var fileName = _Context.CreateChangeLogFilename(_ConfigName, _ChangeLevel);

            FileInfo changeLogFileInfo = new FileInfo(fileName);
            XmlDocument doc = new XmlDocument();
            // Loading the existing log must not resolve external entities or DTDs.
            doc.XmlResolver = null;

            if (!changeLogFileInfo.Exists)
            {
                // Prepend the declaration to protect against I18N, since XmlWrite 
                // will default to UFT-8 -- http://support.microsoft.com/kb/316077
                XmlNode prologue = doc.CreateXmlDeclaration("1.0", null, null);
                doc.AppendChild(prologue);
                XmlNode changes = doc.CreateElement("CHANGES");
                doc.AppendChild(changes);
            }
            else
            {
                doc.Load(fileName);
            }

            // Now that we're starting to hit the disk, we need to time-stamp everything
            long utcTicks = DateTime.UtcNow.Ticks;
            string time = utcTicks.ToString();
            string date = DateTime.Now.ToString();

            string user = WindowsIdentity.GetCurrent().Name;
            string commentPlus = String.Format("{0}: {1}: {2}", user, date, comment);
            // The checksum is the tick count modulo a fixed number, so it depends only on the save
            // time, not on the content.
            string checksum = (utcTicks % 8675309).ToString();
            
            // get the top
            XmlElement topNode = (XmlElement)doc.SelectSingleNode("/child::*");
            topNode.AppendChild(doc.CreateComment(commentPlus));

            // create the change node
            XmlElement changeNode = doc.CreateElement("CHANGE");
            topNode.AppendChild(changeNode);

            // build all the parts
            // we also need to pile these on one really long string, and then parse them as XML
            StringWriter stringWriter = new StringWriter();
            XmlWriter writer = new XmlTextWriter(stringWriter);

            foreach (ChangeStep change in _ChangeList)
            {
                change.ToXml(writer);
            }

            // The writer must be closed to flush the steps before they are parsed into InnerXml.
            writer.Close();

            changeNode.SetAttribute("timeUtc", time);
            changeNode.SetAttribute("checksum", checksum);
            changeNode.InnerXml = _CombinedSteps + stringWriter.ToString();

            try
            {
                string oxml = doc.OuterXml;
                // The flag passed here is true only for levels up to LocalizationCulture in enum
                // order.
                Utilities.EnsureWritable(fileName, (_ChangeLevel <= ChangeLevel.LocalizationCulture));
                doc.Save(fileName);
                // The debug copy is only written after the change log itself has been saved.
                UpdateDebugMerge(comment, date, user);
            }
            catch (ArgumentException e)
            {
                // A failed save is re-raised as an XmlException, with a localized message naming
                // the file.
                throw new XmlException(String.Format(LocalizedStringWrapper.Error_SavingFile, fileName, e.Message), e);
            }

            return File.GetLastWriteTimeUtc(fileName);
        }

        private void UpdateDebugMerge(string comment, string dateString, string modbyString)
        {
            //This is quick & dirty, but it's "only" debugging
            XmlElement topNode = (XmlElement)_Document.SelectSingleNode("/child::*");
            string commentPlus = String.Format("updated in process at {0}\r\nby: {2}\r\ncomment:{1}\r\n", dateString, comment, modbyString);

            // Each save adds another comment before the root of the in-memory document, so these
            // comments build up in the debug file.
            _Document.InsertBefore(_Document.CreateComment(commentPlus), topNode);
            string fileName = _Context.CreateDebugMergeFileName(_ConfigName);

            try
            {
                Utilities.EnsureWritable(fileName,false);
                _Document.Save(fileName);
            }
            catch (Exception)
            {
                // ignore failure to write
            }
        }
        #endregion

        #region Clean Up
        private void CleanUpAfter(ChangeStep change)
        {
            if (change is ConfigRemoveNode)
            {
                CleanUpAfterDelete(change.NodeId);
            }
            if ((change is ConfigSetAttribute) || (change is ConfigRemoveAttribute))
            {
                CleanUpAfterChangeAttribute(change);
            }
        }

        private void CleanUpAfterChangeAttribute(ChangeStep change)
        {
            // Walks backwards from the newest step. Any earlier SET or RMV for the same node and
            // attribute is dropped, because the new step overrides it. The new step itself is
            // skipped by reference.
            for (int i = _ChangeList.Count - 1; i >= 0; i--)
            {
                ChangeStep step = _ChangeList[i];
                if (step != change)
                {
                    // There are two cases to consider:
                    // 1. They're both setting or both remove attribute
                    // 2. We reach the earlier add node or a copy, and stop
                    if ((step is ConfigSetAttribute) || (step is ConfigRemoveAttribute))
                    {
                        if ((step.NodeId == change.NodeId) &&
                            ((ConfigChangeAttribute)step).AttributeName ==
                            ((ConfigChangeAttribute)change).AttributeName)
                        {
                            _ChangeList.RemoveAt(i);
                        }
                    }
                    else if (step is ConfigAddNode)
                    {
                        // Edits made before the node was added cannot exist, so the search stops
                        // here.
                        if (((ConfigAddNode)step).NewNodeId == change.NodeId)
                            break;
                    }
                    else if (step is ConfigCopyNode)
                    {
                        // Any copy ends the search, since a copy may have captured the earlier
                        // value. Removing edits before it would change what was copied.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops pending attribute edits of a deleted node, because they no longer have any effect.
        /// Earlier DEL steps are skipped, and the walk stops at the node's ADD or at any copy.
        /// </summary>
        private void CleanUpAfterDelete(long deletedNodeId)
        {
            for (int i = _ChangeList.Count - 1; i >= 0; i--)
            {
                ChangeStep step = _ChangeList[i];

                if (!(step is ConfigRemoveNode))
                {
                    // There are three cases to consider:
                    // 1. We're removing any set/rmv attributes for the deleted node
                    // 2. We stop at the add node for the deleted node
                    // 3. We stop at any copy node
                    if ((step is ConfigSetAttribute) || (step is ConfigRemoveAttribute))
                    {
                        if (step.NodeId == deletedNodeId)
                        {
                            _ChangeList.RemoveAt(i);
                        }
                    }
                    else if (step is ConfigAddNode)
                    {
                        if (((ConfigAddNode)step).NewNodeId == deletedNodeId)
                            break;
                    }
                    if (step is ConfigCopyNode)
                        break;
                }
            }
        }
        #endregion
    }

}
