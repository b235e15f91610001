using System;
using System.IO;
using System.Xml;
using Welririx.Core.ConfigurationNew;
using System.Security.Principal;

namespace Welririx.Core.ConfigurationNew.Conversion
{
    /// <summary>
    /// Turns a fully merged configuration into a single baseline change log, written to the change
    /// log of the earliest change level and replacing any file already there.
    /// </summary>
    public static class BaselineChangeCreator
    {
        public static void ConvertTotalMergeToBaselineChange(XmlDocument document, ConfigContext context, string configName)
        {
            string fileName = context.CreateChangeLogFilename(configName,ChangeLevelUtilities.GetEarliest());

            // make a new change record
            XmlDocument documentNew = new XmlDocument();
            XmlNode prologue = documentNew.CreateXmlDeclaration("1.0", null, null);
            documentNew.AppendChild(prologue);
            documentNew.AppendChild(documentNew.CreateElement("CHANGES"));

            // put the document into the change record
            long utcTicks = DateTime.UtcNow.Ticks;
            string time = utcTicks.ToString();

            string date = DateTime.Now.Date.ToShortDateString();
            string user = WindowsIdentity.GetCurrent().Name;
            string comment = String.Format("{0}: {1}: {2}", user, date, "Initial create by ConversionUtils BaselineChangeCreator ");
            XmlElement changes = (XmlElement) documentNew.SelectSingleNode("/child::node()");
            changes.AppendChild(documentNew.CreateComment(comment));

            XmlElement change = documentNew.CreateElement("CHANGE");
            changes.AppendChild(change);
            change.SetAttribute("timeUtc", time);

            // build all the parts
            // we also need to pile these on one really long string, and then parse them as XML
            StringWriter stringWriter = new StringWriter();
            XmlWriter writer = new XmlTextWriter(stringWriter);

            // Every element is visited in document order, so each parent's CREATE or ADD is written
            // before any step that refers to its nodeId. Text, comment and other nodes are skipped.
            XmlNodeList all = document.SelectNodes("/descendant::*");
            foreach (XmlElement current in all)
            {
                // Each element must carry a numeric nodeId attribute; a missing one makes
                // Int64.Parse throw and no file is written.
                long nodeId = Int64.Parse(current.GetAttribute("nodeId"));
                // Only the document element has the document as its parent, so exactly one CREATE
                // step is written.
                if (current.ParentNode is XmlDocument)
                {
                    new ConfigCreateRoot(nodeId,current.Name).ToXml(writer);
                }
                else
                {
                    long parentNodeId = Int64.Parse(((XmlElement)current.ParentNode).GetAttribute("nodeId"));
                    new ConfigAddChildNode(parentNodeId,nodeId,current.Name).ToXml(writer);
                }
                foreach (XmlAttribute attr in current.Attributes)
                {
                    // nodeId and nextNodeId are bookkeeping attributes carried by the ADD and
                    // CREATE steps, so they are not replayed as SET steps.
                    if (attr.Name != "nodeId" && attr.Name != "nextNodeId")
                    {
                        new ConfigSetAttribute(nodeId,attr.Name,attr.Value).ToXml(writer);
                    }
                }
            }

            writer.Close();
            // The steps are parsed back into the CHANGE element as markup, so the writer must be
            // closed first to flush every element.
            change.InnerXml = stringWriter.ToString();

            Utilities.EnsureWritable(fileName, true);
            documentNew.Save(fileName);
        }
    }
}
