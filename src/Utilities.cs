/*
 * Packs node ids into longs: the low six digits hold the generated id, the millions hold the
 * change level, and the billions upward hold a copy number. Helpers build, strip and rewrite these
 * ids in XML, and a further helper clears a file's read-only flag.
 */
using System;
using System.IO;
using System.Xml;

namespace Welririx.Core.ConfigurationNew
{
    public static class Utilities
    {
        public const string NodeIdAttributeName = "nodeId";
        public const string NextNodeIdAttributeName = "nextNodeId";
        public const string OrdinalAttributeName = "ordinal";

        private const long CopyNodeIdMultiplier = 1000000000;
        private const long ChangeLevelNodeIdMultiplier = 1000000;

        internal static void IncrementCopyNodes(XmlElement copiedNode, XmlElement newNode, long copyNumber)
        {
            // descendant-or-self::* includes newNode itself, so the whole copied subtree is
            // renumbered; an element without nodeId makes long.Parse throw.
            XmlNodeList qualifiedNodes = newNode.SelectNodes("descendant-or-self::*");
            foreach (XmlElement sameNode in qualifiedNodes)
            {
                long sameNodeQualifiedId = long.Parse(sameNode.GetAttribute(NodeIdAttributeName));
                sameNodeQualifiedId = CreateCopyNodeId(sameNodeQualifiedId, copyNumber);
                sameNode.SetAttribute(NodeIdAttributeName, sameNodeQualifiedId.ToString());
            }
        }


        internal static long GetUnqualifiedNodeId(long qualifiedNodeId)
        {
            return qualifiedNodeId%ChangeLevelNodeIdMultiplier;
        }


        internal static long CreateCopyNodeId(long qualifiedNodeId, long copyNumber)
        {
            // Example: id 20,234,567 with copy number 3 gives 20,234,567 + 3,000,000,000 =
            // 3,020,234,567; the first modulo drops any earlier copy part.
            return qualifiedNodeId%CopyNodeIdMultiplier + CopyNodeIdMultiplier*(copyNumber%CopyNodeIdMultiplier);
        }


        internal static long QualifyNodeId(ChangeLevel changeLevel, long nextGeneratedNodeId)
        {
            // Example: Development (20) with generated id 1,234,567 gives 234,567 + 20,000,000 =
            // 20,234,567, and GetUnqualifiedNodeId returns 234,567.
            return nextGeneratedNodeId%ChangeLevelNodeIdMultiplier + (int) changeLevel*ChangeLevelNodeIdMultiplier;
        }

        /// <summary>
        /// Returns false only when the file was read-only and its flag has just been cleared; a
        /// missing or already writable file returns true, and assertAlreadyWritable turns the
        /// read-only case into an exception.
        /// </summary>
        internal static bool EnsureWritable(string changesFileName, bool assertAlreadyWritable)
        {
            if (File.Exists(changesFileName))
            {
                FileAttributes fileAttributes = File.GetAttributes(changesFileName);
                if ((fileAttributes & FileAttributes.ReadOnly) != 0)
                {
                    if (assertAlreadyWritable)
                    {
                        throw new Exception(string.Format("The configuration file {0} was not writable. Update and lock this file before making changes.", changesFileName));
                    }
                    fileAttributes &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(changesFileName, fileAttributes);
                    return false;
                }
                return true;
            }
            //If the file didn't exist, we are in a writable state.
            return true;
        }
    }
}
