/*
 * Keeps up to ten named actions, each with a sequence string, a condition and an enabled flag,
 * read from the Attribute nodes under /Configuration/Action in an XML file. The loading
 * constructor filters those nodes by a condition string and marks a node as the enabled default
 * when its Name starts with '!'. SetEnabled changes which entry is enabled in memory. When the
 * list came from a file, it also moves the '!' marker in that file and saves it, so the next load
 * starts with the same choice. DefaultSequence reads back the first enabled entry, and AddAction
 * writes new Action elements into a caller's document.
 */
namespace SolriDor.Filters
{
    using SolriDor.Common;
    using System;
    using System.Collections;
    using System.Xml;

    public class ActionButtons : IEnumerable
    {
        /// <summary>
        /// Fixed store of ten slots; only the first Numactions are live, but DefaultSequence and
        /// SetEnabled scan all ten.
        /// </summary>
        private ActionButton[] button;
        private uint numactions;
        /// <summary>
        /// File that SetEnabled rewrites; null after the parameterless constructor, which makes
        /// SetEnabled change memory only.
        /// </summary>
        private string configfilepath;

        /// <summary>
        /// Builds the fallback list: one enabled entry whose name comes from Rules.GetString and
        /// whose sequence is "None".
        /// </summary>
        public ActionButtons()
        {
            this.button = new ActionButton[10];
            this.button[0].Name = Rules.GetString("FE_DEFAULT_ACTION_1");
            this.button[0].Sequence = "None";
            this.button[0].Enabled = true;
            this.Numactions = 1;
            this.configfilepath = null;
        }

        /// <summary>
        /// Loads entries from configfile for the given condition. Any exception while loading is
        /// traced and keeps the entries added so far, and an empty result falls back to the single
        /// default entry.
        /// </summary>
        public ActionButtons(string configfile, string condition)
        {
            string displayName;
            string sequence;
            string attributeValue;
            string rawName;
            bool isDefault;
            uint defaultIndex;
            this.configfilepath = configfile;
            this.button = new ActionButton[10];
            attributeValue = "";
            displayName = "";
            rawName = "";
            sequence = "";
            isDefault = false;
            defaultIndex = 0;
            try
            {
                string expression;
                XmlDocument document = XmlManager.CreateXmlDocument();
                document = Rules.Utilities.LoadXmlFromFile(configfile);
                if (document != null)
                {
                    expression = "/Configuration/Action/Attribute";
                    foreach (XmlNode node in document.SelectNodes(expression))
                    {
                        if (XmlManager.GetAttributeValue(node, "Name") != null)
                        {
                            rawName = XmlManager.GetAttributeValue(node, "Name");
                            // A leading '!' marks the stored default and is cut off before the
                            // name is resolved, so "!FE_DEFAULT_ACTION_2" becomes an enabled entry
                            // showing the text Rules.GetString returns for FE_DEFAULT_ACTION_2.
                            if (rawName[0] == '!')
                            {
                                isDefault = true;
                                attributeValue = rawName.Remove(0, 1);
                            }
                            else
                            {
                                isDefault = false;
                                attributeValue = rawName;
                            }
                            if (attributeValue.Contains("FE_DEFAULT"))
                            {
                                displayName = Rules.GetString(attributeValue);
                            }
                            else
                            {
                                displayName = attributeValue;
                            }
                            // A node with a Condition is kept only for that exact condition, and a
                            // node without one is kept only when condition is empty; with
                            // condition "A", nodes marked "A" load and unmarked nodes are skipped.
                            if (XmlManager.GetAttributeValue(node, "Condition") != null)
                            {
                                if (XmlManager.GetAttributeValue(node, "Condition") != condition)
                                {
                                    continue;
                                }
                            }
                            else if (condition != "")
                            {
                                continue;
                            }
                            if (XmlManager.GetAttributeValue(node, "Sequence") != null)
                            {
                                sequence = XmlManager.GetAttributeValue(node, "Sequence");
                                // Entries with an empty display name or sequence are dropped;
                                // AddButton stops storing once ten are held.
                                if ((displayName.Length > 0) && (sequence.Length > 0))
                                {
                                    this.AddButton(displayName, sequence, isDefault, condition);
                                }
                            }
                        }
                    }
                    // When no loaded node carried '!', slot 0 is enabled so DefaultSequence has an
                    // entry to return.
                    bool enabled = false;
                    int index = 0;
                    while (index < this.Numactions)
                    {
                        if (this.button[index].Enabled)
                        {
                            enabled = true;
                            break;
                        }
                        index++;
                    }
                    if (!enabled)
                    {
                        if (defaultIndex > 0)
                        {
                            this.button[(int) (defaultIndex - 1)].Enabled = true;
                        }
                        else
                        {
                            this.button[0].Enabled = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MelraviaTrace.TraceError("ActionButtons exception: " + exception.Message);
            }
            // Also reached after a caught exception; with nothing loaded, the object matches the
            // parameterless one but keeps configfilepath.
            if (this.Numactions < 1)
            {
                this.button[0].Name = Rules.GetString("FE_DEFAULT_ACTION_1");
                this.button[0].Sequence = "None";
                this.button[0].Enabled = true;
                this.Numactions = 1;
            }
        }

        /// <summary>
        /// Yields only the live entries, in load order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int iterator = 0; iterator < this.Numactions; iterator++)
            {
                yield return this.button[iterator];
            }
        }

        public uint Numactions
        {
            get
            {
                return this.numactions;
            }
            set
            {
                // Clamped to the ten slots; setting 12 stores 10.
                this.numactions = Math.Min(value, (uint) 10);
            }
        }

        /// <summary>
        /// Returns the Sequence of the lowest enabled slot, or "None" when no slot is enabled.
        /// Several slots can be enabled after loading, since each '!' node is added enabled.
        /// </summary>
        public string DefaultSequence
        {
            get
            {
                for (int i = 0; i < 10; i++)
                {
                    if (this.button[i].Enabled)
                    {
                        return this.button[i].Sequence;
                    }
                }
                return "None";
            }
        }

        /// <summary>
        /// Stores into the next free slot and returns false, or returns true without storing when
        /// ten entries are already held. defaultbutton becomes the entry's Enabled state.
        /// </summary>
        public bool AddButton(string name, string sequence, bool defaultbutton, string condition)
        {
            if (this.Numactions >= 10)
            {
                this.Numactions = 9;
                return true;
            }
            this.button[this.Numactions].Name = name;
            this.button[this.Numactions].Sequence = sequence;
            this.button[this.Numactions].Condition = condition;
            this.button[this.Numactions].Enabled = defaultbutton;
            this.Numactions++;
            return false;
        }

        public bool SetEnabled(string name)
        {
            bool found = false;
            string attributeValue = "";
            string rawName = "";
            string condition = "";
            // Matching is on the shown name; if several slots share it, the last one stays
            // enabled. That entry's condition selects which XML nodes the file update touches.
            for (uint index = 0; index < 10; index++)
            {
                if (this.button[index].Name == name)
                {
                    for (uint other = 0; other < 10; other++)
                    {
                        this.button[other].Enabled = false;
                    }
                    this.button[index].Enabled = true;
                    condition = this.button[index].Condition;
                    found = true;
                }
            }
            // Without a match, or for a list not loaded from a file, only the in-memory state
            // changes and found is returned.
            if (!found || (this.configfilepath == null))
            {
                return found;
            }
            try
            {
                XmlDocument document = XmlManager.CreateXmlDocument();
                document = Rules.Utilities.LoadXmlFromFile(this.configfilepath);
                string expression = "/Configuration/Action/Attribute";
                XmlNodeList list = document.SelectNodes(expression);
                string nodeCondition = "";
                // First pass removes the '!' from every node sharing the chosen condition, with a
                // missing Condition counting as "", so defaults stored for other conditions are
                // kept.
                foreach (XmlNode node in list)
                {
                    if (XmlManager.GetAttributeValue(node, "Name") != null)
                    {
                        rawName = XmlManager.GetAttributeValue(node, "Name");
                    }
                    else
                    {
                        rawName = "";
                    }
                    if (XmlManager.GetAttributeValue(node, "Condition") != null)
                    {
                        nodeCondition = XmlManager.GetAttributeValue(node, "Condition");
                    }
                    else
                    {
                        nodeCondition = "";
                    }
                    if ((rawName.Length > 0) && (rawName[0] == '!') && (nodeCondition == condition))
                    {
                        attributeValue = rawName.Remove(0, 1);
                        found = XmlManager.SetAttributeValue(node, "Name", attributeValue);
                    }
                }
                // Second pass runs after the first so names are compared without a marker. Display
                // names are resolved as in the constructor, and only the first node matching both
                // name and condition gets the '!' prefix.
                foreach (XmlNode node in list)
                {
                    string displayName;
                    if (XmlManager.GetAttributeValue(node, "Name") != null)
                    {
                        rawName = XmlManager.GetAttributeValue(node, "Name");
                    }
                    else
                    {
                        rawName = "";
                    }
                    if (XmlManager.GetAttributeValue(node, "Condition") != null)
                    {
                        nodeCondition = XmlManager.GetAttributeValue(node, "Condition");
                    }
                    else
                    {
                        nodeCondition = "";
                    }
                    if (rawName.Contains("FE_DEFAULT"))
                    {
                        displayName = Rules.GetString(rawName);
                    }
                    else
                    {
                        displayName = rawName;
                    }
                    if ((displayName == name) && (condition == nodeCondition))
                    {
                        attributeValue = "!" + rawName;
                        found = XmlManager.SetAttributeValue(node, "Name", attributeValue);
                        break;
                    }
                }
                // found now holds the result of the last SetAttributeValue call, and the file is
                // written only when it is true.
                if (found)
                {
                    Rules.Utilities.SaveXmlToFile(document, this.configfilepath);
                }
                return found;
            }
            catch (Exception exception)
            {
                // Any load, parse or save failure returns false, though the enabled flags in
                // memory were already changed above.
                MelraviaTrace.TraceError("ActionButtons SetEnable exception: " + exception.Message);
            }
            return false;
        }

        /// <summary>
        /// Appends an Action element under rootNode with two Attribute children, the first carrying
        /// Name and the second Sequence. It does not touch the button list or save the document,
        /// and it returns false after tracing any exception.
        /// </summary>
        public bool AddAction(XmlDocument doc, XmlNode rootNode, string strName, string strSequence)
        {
            try
            {
                XmlNode newChild = doc.CreateElement("Action");
                XmlNode actionNode = rootNode.AppendChild(newChild);
                newChild = doc.CreateElement("Attribute");
                XmlManager.CreateAttribute(newChild, "Name", strName);
                actionNode.AppendChild(newChild);
                newChild = doc.CreateElement("Attribute");
                XmlManager.CreateAttribute(newChild, "Sequence", strSequence);
                actionNode.AppendChild(newChild);
                return true;
            }
            catch (Exception exception)
            {
                MelraviaTrace.TraceError("AddAction exception: " + exception.Message);
            }
            return false;
        }
    }
}
