/*
 * Defines combinable copy flags and ordered change levels whose numeric values are packed into
 * node ids by QualifyNodeId.
 */
using System;

namespace Welririx.Core.ConfigurationNew
{

    [Flags]
    public enum CopyFromXmlOptions
    {
        None = 0,
        DeepCopy = 1,
        AllowMerge = 2,
    }


    public enum ChangeLevel
    {
        Baseline = 10,
        Development = 20,
        LocalizationLanguage = 30,
        LocalizationCulture = 35,
        Integration = 40,
        Agency = 50,
    }
}
