using UnityEngine;

namespace Belvatix.Global
{
    /// <summary>Editor hint: the field takes one of the strings listed in a file.</summary>
    class SpStringListAttribute : PropertyAttribute
    {
        public SpStringListAttribute(string listFile, string label, string tooltip)
        {
            this.listFile = listFile;
            this.label = label;
            this.tooltip = tooltip;
        }

        public string listFile { get; private set; }
        public string label { get; private set; }
        public string tooltip { get; private set; }
    }

    /// <summary>Editor hint: the field takes a screen id.</summary>
    class SpScreenIdAttribute : PropertyAttribute
    {
    }
}
