/*
 * Keeps the control module's settings in process-wide static state, held in nested static classes
 * for general options, per-patient-size exposure profiles, voltage and current limits, acquisition
 * choices and service calibration values, each starting from its field defaults. Save writes the
 * persisted values as attributes, one XML element per group, and overwrites controlmodule.config
 * in the directory given by Common.Rules.MelraviaDirectory. Load reads that file back through a
 * forward-only XmlReader, matches elements by name, assigns the properties and clamps the voltage
 * limits into fixed ranges. Both methods swallow every exception, so a failed save or a partial
 * load leaves the in-memory values as they are and gives the caller no signal.
 */
using System;
using System.Drawing;
using System.IO;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;

namespace SolriDor.ProductPAN
{
    // *****************************************************************************
    /// <summary>
    /// Module Configuration Definition
    /// </summary>
    [Serializable()]
    public static class ModuleConfiguration
    {
        /// <summary>
        /// Saves the module configuration file
        /// </summary>
        public static void Save()
        {
            // The whole document is built in memory and written only at the end. An exception
            // while building, such as a null Version or Language whose ToString call throws, jumps
            // to the empty catch before the file is touched, so the previous file stays as it was.
            try
            {
                // create an xml document for the config file
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmldecl;
                // An empty standalone argument leaves the standalone attribute out, so the
                // declaration carries only version 1.0 and utf-8 encoding.
                xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", "");
                // DocumentElement is still null here, and InsertBefore with a null reference node
                // appends. The declaration therefore becomes the document's first child, and the
                // root element appended next follows it.
                doc.InsertBefore(xmldecl, doc.DocumentElement);
                XmlAttribute atr;

                // main elements node
                XmlNode elements = doc.CreateElement("ModuleConfiguration");
                // The root holds five group elements in this order: PatientSizes, VoltageLimits,
                // General, AcquisitionSetup and ServiceSetup. Load does not depend on this
                // nesting, because it matches element names wherever they appear.
                doc.AppendChild(elements);

                // Patient Sizes node
                XmlNode Profiles = doc.CreateElement("PatientSizes");
                // PatientSizes holds eight child elements with no content. The first four are
                // panoramic profiles with kV, mA and JawShape, and the last four are TMJ profiles
                // with only kV_TMJ and mA_TMJ.
                elements.AppendChild(Profiles);

                // Large Adult Node
                XmlNode LargeAdult = doc.CreateElement("LargeAdult");
                Profiles.AppendChild(LargeAdult);

                // One atr variable is reused for every attribute, and each CreateAttribute call
                // returns a new attribute. Attributes are written in the order they are appended.
                // Each name must match, case for case, the string Load passes to GetAttribute. A
                // renamed attribute reads back as missing, and a missing integer loads as 0.
                atr = doc.CreateAttribute("kV");
                atr.Value = ProfileProperties.LargeAdult_kV.ToString();
                LargeAdult.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA");
                atr.Value = ProfileProperties.LargeAdult_mA.ToString();
                LargeAdult.Attributes.Append(atr);
                atr = doc.CreateAttribute("JawShape");
                // ToString writes a JawType by its enum member name, such as Normal, which is the
                // text the JawShape switch in Load matches. Any other text is ignored on load, and
                // the previous value is kept.
                atr.Value = ProfileProperties.LargeAdult_JawShape.ToString();
                LargeAdult.Attributes.Append(atr);


                // Adult Node
                XmlNode Adult = doc.CreateElement("Adult");
                // Profile elements go into PatientSizes in the order large adult, adult, small
                // adult, pedo. Load finds them by name, so this order only shapes the file layout.
                Profiles.AppendChild(Adult);

                atr = doc.CreateAttribute("kV");
                atr.Value = ProfileProperties.Adult_kV.ToString();
                Adult.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA");
                atr.Value = ProfileProperties.Adult_mA.ToString();
                Adult.Attributes.Append(atr);
                atr = doc.CreateAttribute("JawShape");
                atr.Value = ProfileProperties.Adult_JawShape.ToString();
                Adult.Attributes.Append(atr);


                // Small Adult Node
                XmlNode SmallAdult = doc.CreateElement("SmallAdult");
                Profiles.AppendChild(SmallAdult);

                atr = doc.CreateAttribute("kV");
                atr.Value = ProfileProperties.SmallAdult_kV.ToString();
                SmallAdult.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA");
                atr.Value = ProfileProperties.SmallAdult_mA.ToString();
                SmallAdult.Attributes.Append(atr);
                atr = doc.CreateAttribute("JawShape");
                atr.Value = ProfileProperties.SmallAdult_JawShape.ToString();
                SmallAdult.Attributes.Append(atr);


                // Pedo Node
                XmlNode Pedo = doc.CreateElement("Pedo");
                Profiles.AppendChild(Pedo);

                atr = doc.CreateAttribute("kV");
                atr.Value = ProfileProperties.Pedo_kV.ToString();
                Pedo.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA");
                atr.Value = ProfileProperties.Pedo_mA.ToString();
                Pedo.Attributes.Append(atr);
                atr = doc.CreateAttribute("JawShape");
                atr.Value = ProfileProperties.Pedo_JawShape.ToString();
                Pedo.Attributes.Append(atr);

                // Large Adult TMJ Node
                XmlNode LargeAdultTMJ = doc.CreateElement("LargeAdult_TMJ");
                Profiles.AppendChild(LargeAdultTMJ);

                // TMJ elements use the attribute names kV_TMJ and mA_TMJ instead of kV and mA, and
                // they carry no jaw shape. Load reads them under the same suffixed names.
                atr = doc.CreateAttribute("kV_TMJ");
                atr.Value = ProfileProperties.LargeAdult_kV_TMJ.ToString();
                LargeAdultTMJ.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA_TMJ");
                atr.Value = ProfileProperties.LargeAdult_mA_TMJ.ToString();
                LargeAdultTMJ.Attributes.Append(atr);

                // Adult TMJ Node
                XmlNode AdultTMJ = doc.CreateElement("Adult_TMJ");
                Profiles.AppendChild(AdultTMJ);

                atr = doc.CreateAttribute("kV_TMJ");
                atr.Value = ProfileProperties.Adult_kV_TMJ.ToString();
                AdultTMJ.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA_TMJ");
                atr.Value = ProfileProperties.Adult_mA_TMJ.ToString();
                AdultTMJ.Attributes.Append(atr);


                // Small Adult TMJ Node
                XmlNode SmallAdultTMJ = doc.CreateElement("SmallAdult_TMJ");
                Profiles.AppendChild(SmallAdultTMJ);

                atr = doc.CreateAttribute("kV_TMJ");
                atr.Value = ProfileProperties.SmallAdult_kV_TMJ.ToString();
                SmallAdultTMJ.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA_TMJ");
                atr.Value = ProfileProperties.SmallAdult_mA_TMJ.ToString();
                SmallAdultTMJ.Attributes.Append(atr);


                // Pedo TMJ Node
                XmlNode PedoTMJ = doc.CreateElement("Pedo_TMJ");
                Profiles.AppendChild(PedoTMJ);

                atr = doc.CreateAttribute("kV_TMJ");
                atr.Value = ProfileProperties.Pedo_kV_TMJ.ToString();
                PedoTMJ.Attributes.Append(atr);
                atr = doc.CreateAttribute("mA_TMJ");
                atr.Value = ProfileProperties.Pedo_mA_TMJ.ToString();
                PedoTMJ.Attributes.Append(atr);

                // Voltage Limits Node
                XmlNode voltageLimits = doc.CreateElement("VoltageLimits");
                // VoltageLimits sits directly under the root, beside PatientSizes. Values are
                // written exactly as they are set in memory. Clamping to the fixed ranges happens
                // only in Load, so an out-of-range limit is saved unchanged and corrected on the
                // next load.
                elements.AppendChild(voltageLimits);

                atr = doc.CreateAttribute("Max_kV");
                atr.Value = VoltageLimits.Max_kV.ToString();
                voltageLimits.Attributes.Append(atr);
                atr = doc.CreateAttribute("Max_mA");
                atr.Value = VoltageLimits.Max_mA.ToString();
                voltageLimits.Attributes.Append(atr);
                atr = doc.CreateAttribute("Min_kV");
                atr.Value = VoltageLimits.Min_kV.ToString();
                voltageLimits.Attributes.Append(atr);
                atr = doc.CreateAttribute("Min_mA");
                atr.Value = VoltageLimits.Min_mA.ToString();
                voltageLimits.Attributes.Append(atr);

                // The TMJ bounds are appended to the same VoltageLimits element after the four
                // panoramic bounds, so the element carries eight attributes.
                atr = doc.CreateAttribute("Max_kV_TMJ");
                atr.Value = VoltageLimits.Max_kV_TMJ.ToString();
                voltageLimits.Attributes.Append(atr);
                atr = doc.CreateAttribute("Max_mA_TMJ");
                atr.Value = VoltageLimits.Max_mA_TMJ.ToString();
                voltageLimits.Attributes.Append(atr);
                atr = doc.CreateAttribute("Min_kV_TMJ");
                atr.Value = VoltageLimits.Min_kV_TMJ.ToString();
                voltageLimits.Attributes.Append(atr);
                atr = doc.CreateAttribute("Min_mA_TMJ");
                atr.Value = VoltageLimits.Min_mA_TMJ.ToString();
                voltageLimits.Attributes.Append(atr);

                // General Node
                XmlNode general = doc.CreateElement("General");
                elements.AppendChild(general);

                // bool.ToString writes True or False, which Convert.ToBoolean in Load parses back.
                // If the attribute is missing on load, the flag becomes false instead of keeping
                // its default.
                atr = doc.CreateAttribute("SlidingControls");
                atr.Value = General.SlidingControls.ToString();
                general.Attributes.Append(atr);
                atr = doc.CreateAttribute("SpineCompensation");
                atr.Value = General.SpineCompensation.ToString();
                general.Attributes.Append(atr);
                atr = doc.CreateAttribute("DisplayDosage");
                atr.Value = General.DisplayDosage.ToString();
                general.Attributes.Append(atr);
                // Version is written here, but the General branch of Load does not read it. After
                // a load, Version keeps whatever value it already had in memory.
                atr = doc.CreateAttribute("Version");
                atr.Value = General.Version.ToString();
                general.Attributes.Append(atr);
                // Language is a string, so ToString returns it unchanged; if it is null the call
                // throws and nothing is saved. PatientName and ClinicName are not written at all,
                // so they last only for the running process.
                atr = doc.CreateAttribute("Language");
                atr.Value = General.Language.ToString();
                general.Attributes.Append(atr);

                // Acquisition Setup Node
                XmlNode acquisitionSetup = doc.CreateElement("AcquisitionSetup");
                elements.AppendChild(acquisitionSetup);

                atr = doc.CreateAttribute("JawShape");
                atr.Value = AcquisitionSetup.JawShape.ToString();
                acquisitionSetup.Attributes.Append(atr);
                // PatientSize and Projection are also written by enum member name. Load recognizes
                // Child, Small, Adult and Large for the size, and StandardPAN, EnhancedPAN,
                // BitewingPAN, TMJ and Cephalometric for the projection.
                atr = doc.CreateAttribute("PatientSize");
                atr.Value = AcquisitionSetup.PatientSize.ToString();
                acquisitionSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("Projection");
                atr.Value = AcquisitionSetup.Projection.ToString();
                acquisitionSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("Segment1");
                atr.Value = AcquisitionSetup.Segment1.ToString();
                acquisitionSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("Segment2");
                atr.Value = AcquisitionSetup.Segment2.ToString();
                acquisitionSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("Segment3");
                atr.Value = AcquisitionSetup.Segment3.ToString();
                acquisitionSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("Segment4");
                atr.Value = AcquisitionSetup.Segment4.ToString();
                acquisitionSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("Segment5");
                atr.Value = AcquisitionSetup.Segment5.ToString();
                acquisitionSetup.Attributes.Append(atr);
                // KVIndex and MAIndex are stored as plain integers. On load they pass through
                // Convert.ToInt16, so a stored value outside -32768 to 32767 throws and ends the
                // load.
                atr = doc.CreateAttribute("KVIndex");
                atr.Value = AcquisitionSetup.KVIndex.ToString();
                acquisitionSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("MAIndex");
                atr.Value = AcquisitionSetup.MAIndex.ToString();
                acquisitionSetup.Attributes.Append(atr);

                // Service Setup Node
                XmlNode serviceSetup = doc.CreateElement("ServiceSetup");
                elements.AppendChild(serviceSetup);

                atr = doc.CreateAttribute("CalibrateSensor_kV");
                // The ServiceSetup members are reached here through the outer class name, which
                // resolves to the same static members as the unqualified names used by the other
                // groups.
                atr.Value = ModuleConfiguration.ServiceSetup.CalibrateSensor_kV.ToString();
                serviceSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("CalibrateSensor_mA");
                atr.Value = ModuleConfiguration.ServiceSetup.CalibrateSensor_mA.ToString();
                serviceSetup.Attributes.Append(atr);
                // The XML attribute name follows the property CalibrateSensor_mAStep, not its
                // backing field calibrateSensor_StepmA. Load reads the same attribute name.
                atr = doc.CreateAttribute("CalibrateSensor_mAStep");
                atr.Value = ModuleConfiguration.ServiceSetup.CalibrateSensor_mAStep.ToString();
                serviceSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("CalibrateCollimator_kV");
                atr.Value = ModuleConfiguration.ServiceSetup.CalibrateCollimator_kV.ToString();
                serviceSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("CalibrateCollimator_mA");
                atr.Value = ModuleConfiguration.ServiceSetup.CalibrateCollimator_mA.ToString();
                serviceSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("VerifyAdjustCollimator_kV");
                atr.Value = ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_kV.ToString();
                serviceSetup.Attributes.Append(atr);
                atr = doc.CreateAttribute("VerifyAdjustCollimator_mA");
                atr.Value = ModuleConfiguration.ServiceSetup.VerifyAdjustCollimator_mA.ToString();
                serviceSetup.Attributes.Append(atr);


                // XmlDocument.Save overwrites the whole file. It throws if the Melravia folder
                // under common application data does not exist; that exception is swallowed, so
                // nothing is saved and the caller is not told.
                doc.Save(Path.Combine(Common.Rules.MelraviaDirectory, "controlmodule.config"));
            }
            catch
            {

            }

        }

        /// <summary>
        /// Loads the module configuration file
        /// </summary>
        public static void Load()
        {
            // Every exception from opening, parsing or converting is swallowed. Properties are
            // assigned as their elements are reached, so a failure part way through leaves earlier
            // groups updated and later groups at their previous values.
            try
            {
                // open an xml reader for the config file
                string filename = "";

                filename = Path.Combine(Common.Rules.MelraviaDirectory, "controlmodule.config");

                // If the file does not exist, nothing is read, and every setting keeps its field
                // default or the value last assigned in this process.
                if (File.Exists(filename))
                {
                    // XmlReader is forward-only. Each element is examined once, in file order, and
                    // its attributes are read while the reader is positioned on it.
                    XmlReader reader = XmlReader.Create(filename);
                    // MoveToContent skips the declaration and any leading whitespace or comments
                    // and stops on the root element. The first Read then moves past the root, so
                    // the loop starts at the root's first child node.
                    reader.MoveToContent();

                    // Read visits every node, including whitespace and end tags, and returns false
                    // at the end of the file. Each test compares reader.Name with one element
                    // name, case-sensitively and regardless of nesting. An end tag has its start
                    // tag's name but no attributes. A hand-written General element with a separate
                    // end tag would match twice, and on the second pass every GetAttribute returns
                    // null, so the values become 0 or false. Elements written by Save have no
                    // content and are self-closing, so they produce no end tags.
                    while (reader.Read())
                    {
                        // Profile Properties
                        if (reader.Name == "LargeAdult")
                        {
                            // GetAttribute returns null when the attribute is absent. Neither null
                            // nor any unlisted text matches a case, so the jaw shape keeps its
                            // previous value. The three case strings must match the JawType member
                            // names that Save writes.
                            switch (reader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    ProfileProperties.LargeAdult_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    ProfileProperties.LargeAdult_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    ProfileProperties.LargeAdult_JawShape = JawType.Wide;
                                    break;
                            }

                            // Convert.ToInt16 turns a missing (null) attribute into 0, so, unlike
                            // the jaw shape, a missing kV or mA overwrites the default with 0.
                            // Non-integer text throws FormatException, and a value beyond the
                            // Int16 range throws OverflowException; either one ends the load
                            // through the outer catch. The short result widens into the int
                            // property.
                            ProfileProperties.LargeAdult_kV = Convert.ToInt16(reader.GetAttribute("kV"));
                            ProfileProperties.LargeAdult_mA = Convert.ToInt16(reader.GetAttribute("mA"));
                        }
                        else if (reader.Name == "Adult")
                        {
                            switch (reader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    ProfileProperties.Adult_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    ProfileProperties.Adult_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    ProfileProperties.Adult_JawShape = JawType.Wide;
                                    break;
                            }

                            ProfileProperties.Adult_kV = Convert.ToInt16(reader.GetAttribute("kV"));
                            ProfileProperties.Adult_mA = Convert.ToInt16(reader.GetAttribute("mA"));
                        }
                        else if (reader.Name == "SmallAdult")
                        {
                            switch (reader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    ProfileProperties.SmallAdult_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    ProfileProperties.SmallAdult_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    ProfileProperties.SmallAdult_JawShape = JawType.Wide;
                                    break;
                            }

                            ProfileProperties.SmallAdult_kV = Convert.ToInt16(reader.GetAttribute("kV"));
                            ProfileProperties.SmallAdult_mA = Convert.ToInt16(reader.GetAttribute("mA"));
                        }
                        else if (reader.Name == "Pedo")
                        {
                            switch (reader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    ProfileProperties.Pedo_JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    ProfileProperties.Pedo_JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    ProfileProperties.Pedo_JawShape = JawType.Wide;
                                    break;
                            }

                            ProfileProperties.Pedo_kV = Convert.ToInt16(reader.GetAttribute("kV"));
                            ProfileProperties.Pedo_mA = Convert.ToInt16(reader.GetAttribute("mA"));
                        }
                        else if (reader.Name == "LargeAdult_TMJ")
                        {
                            // TMJ profiles read the suffixed attribute names, and no jaw shape is
                            // stored or read for them.
                            ProfileProperties.LargeAdult_kV_TMJ = Convert.ToInt16(reader.GetAttribute("kV_TMJ"));
                            ProfileProperties.LargeAdult_mA_TMJ = Convert.ToInt16(reader.GetAttribute("mA_TMJ"));
                        }
                        else if (reader.Name == "Adult_TMJ")
                        {
                            ProfileProperties.Adult_kV_TMJ = Convert.ToInt16(reader.GetAttribute("kV_TMJ"));
                            ProfileProperties.Adult_mA_TMJ = Convert.ToInt16(reader.GetAttribute("mA_TMJ"));
                        }
                        else if (reader.Name == "SmallAdult_TMJ")
                        {
                            ProfileProperties.SmallAdult_kV_TMJ = Convert.ToInt16(reader.GetAttribute("kV_TMJ"));
                            ProfileProperties.SmallAdult_mA_TMJ = Convert.ToInt16(reader.GetAttribute("mA_TMJ"));
                        }
                        else if (reader.Name == "Pedo_TMJ")
                        {
                            ProfileProperties.Pedo_kV_TMJ = Convert.ToInt16(reader.GetAttribute("kV_TMJ"));
                            ProfileProperties.Pedo_mA_TMJ = Convert.ToInt16(reader.GetAttribute("mA_TMJ"));
                        }

                        // Voltage Limits
                        if (reader.Name == "VoltageLimits")
                        {
                            // VoltageLimits is tested by its own if, outside the profile else-if
                            // chain. A node has only one name, so at most one of these blocks runs
                            // for any node.
                            VoltageLimits.Max_kV = Convert.ToInt16(reader.GetAttribute("Max_kV"));
                            VoltageLimits.Max_mA = Convert.ToInt16(reader.GetAttribute("Max_mA"));
                            VoltageLimits.Min_kV = Convert.ToInt16(reader.GetAttribute("Min_kV"));
                            VoltageLimits.Min_mA = Convert.ToInt16(reader.GetAttribute("Min_mA"));

                            // After reading, each panoramic limit is clamped on one side only.
                            // Min_mA is raised to at least 4, Max_mA lowered to at most 14, Min_kV
                            // raised to at least 64 and Max_kV lowered to at most 84. For example,
                            // a stored Min_kV of 60 becomes 64 and a Max_kV of 90 becomes 84,
                            // while a Max_kV of 70 is kept. A missing minimum reads as 0 and is
                            // raised to its floor.
                            if (VoltageLimits.Min_mA < 4)
                            {
                                VoltageLimits.Min_mA = 4;
                            }
                            if (VoltageLimits.Max_mA > 14)
                            {
                                VoltageLimits.Max_mA = 14;
                            }
                            if (VoltageLimits.Min_kV < 64)
                            {
                                VoltageLimits.Min_kV = 64;
                            }
                            if (VoltageLimits.Max_kV > 84)
                            {
                                VoltageLimits.Max_kV = 84;
                            }

                            // The TMJ limits use the same ceilings of 14 mA and 84 kV, but a lower
                            // kV floor of 54 instead of 64.
                            VoltageLimits.Max_kV_TMJ = Convert.ToInt16(reader.GetAttribute("Max_kV_TMJ"));
                            VoltageLimits.Max_mA_TMJ = Convert.ToInt16(reader.GetAttribute("Max_mA_TMJ"));
                            VoltageLimits.Min_kV_TMJ = Convert.ToInt16(reader.GetAttribute("Min_kV_TMJ"));
                            VoltageLimits.Min_mA_TMJ = Convert.ToInt16(reader.GetAttribute("Min_mA_TMJ"));

                            if (VoltageLimits.Min_mA_TMJ < 4 || VoltageLimits.Min_mA_TMJ == 0)
                            {
                                VoltageLimits.Min_mA_TMJ = 4;
                            }
                            // A missing Max_mA_TMJ reads as 0, which is not above 14, so the == 0
                            // test is what replaces it with 14. Max_kV_TMJ works the same way and
                            // becomes 84. A Min_kV_TMJ of 50 is raised to 54.
                            if (VoltageLimits.Max_mA_TMJ > 14 || VoltageLimits.Max_mA_TMJ == 0)
                            {
                                VoltageLimits.Max_mA_TMJ = 14;
                            }
                            if (VoltageLimits.Min_kV_TMJ < 54 || VoltageLimits.Min_kV_TMJ == 0)
                            {
                                VoltageLimits.Min_kV_TMJ = 54;
                            }
                            if (VoltageLimits.Max_kV_TMJ > 84 || VoltageLimits.Max_kV_TMJ == 0)
                            {
                                VoltageLimits.Max_kV_TMJ = 84;
                            }
                        }

                        // General
                        if (reader.Name == "General")
                        {
                            // Each flag is overwritten even when its attribute is missing, because
                            // Convert.ToBoolean of null gives false. Text other than True or
                            // False, in any letter case, throws FormatException and ends the load.
                            General.SlidingControls = Convert.ToBoolean(reader.GetAttribute("SlidingControls"));
                            General.SpineCompensation = Convert.ToBoolean(reader.GetAttribute("SpineCompensation"));
                            General.DisplayDosage = Convert.ToBoolean(reader.GetAttribute("DisplayDosage"));
                            // Only Language is guarded against a missing attribute, so a file
                            // without it keeps the current language, which is en-US by default.
                            if (reader.GetAttribute("Language") != null)
                                General.Language = Convert.ToString(reader.GetAttribute("Language"));
                        }

                        // Acquisition Setup
                        if (reader.Name == "AcquisitionSetup")
                        {
                            // The enum switches here follow the same rule as the profile jaw
                            // shapes: missing or unknown text leaves the current selection
                            // unchanged.
                            switch (reader.GetAttribute("JawShape"))
                            {
                                case "Narrow":
                                    AcquisitionSetup.JawShape = JawType.Narrow;
                                    break;
                                case "Normal":
                                    AcquisitionSetup.JawShape = JawType.Normal;
                                    break;
                                case "Wide":
                                    AcquisitionSetup.JawShape = JawType.Wide;
                                    break;
                            }
                            // Each case string matches a PatientType member name as Save writes
                            // it.
                            switch (reader.GetAttribute("PatientSize"))
                            {
                                case "Child":
                                    AcquisitionSetup.PatientSize = PatientType.Child;
                                    break;
                                case "Small":
                                    AcquisitionSetup.PatientSize = PatientType.Small;
                                    break;
                                case "Adult":
                                    AcquisitionSetup.PatientSize = PatientType.Adult;
                                    break;
                                case "Large":
                                    AcquisitionSetup.PatientSize = PatientType.Large;
                                    break;
                            }
                            switch (reader.GetAttribute("Projection"))
                            {
                                case "StandardPAN":
                                    AcquisitionSetup.Projection = ProjectionType.StandardPAN;
                                    break;
                                case "EnhancedPAN":
                                    AcquisitionSetup.Projection = ProjectionType.EnhancedPAN;
                                    break;
                                case "BitewingPAN":
                                    AcquisitionSetup.Projection = ProjectionType.BitewingPAN;
                                    break;
                                case "TMJ":
                                    AcquisitionSetup.Projection = ProjectionType.TMJ;
                                    break;
                                case "Cephalometric":
                                    AcquisitionSetup.Projection = ProjectionType.Cephalometric;
                                    break;
                            }
                            // Unlike the enums, the five segment flags and the two indexes are
                            // overwritten whenever AcquisitionSetup is matched. A missing segment
                            // attribute turns that segment off, and a missing index becomes 0.
                            AcquisitionSetup.Segment1 = Convert.ToBoolean(reader.GetAttribute("Segment1"));
                            AcquisitionSetup.Segment2 = Convert.ToBoolean(reader.GetAttribute("Segment2"));
                            AcquisitionSetup.Segment3 = Convert.ToBoolean(reader.GetAttribute("Segment3"));
                            AcquisitionSetup.Segment4 = Convert.ToBoolean(reader.GetAttribute("Segment4"));
                            AcquisitionSetup.Segment5 = Convert.ToBoolean(reader.GetAttribute("Segment5"));
                            AcquisitionSetup.KVIndex = Convert.ToInt16(reader.GetAttribute("KVIndex"));
                            AcquisitionSetup.MAIndex = Convert.ToInt16(reader.GetAttribute("MAIndex"));
                        }

                        // Service Setup
                        if (reader.Name == "ServiceSetup")
                        {
                            // All seven service values follow the same conversion rules: a missing
                            // attribute becomes 0, and invalid or out-of-range text ends the load.
                            ServiceSetup.CalibrateSensor_kV = Convert.ToInt16(reader.GetAttribute("CalibrateSensor_kV"));
                            ServiceSetup.CalibrateSensor_mA = Convert.ToInt16(reader.GetAttribute("CalibrateSensor_mA"));
                            ServiceSetup.CalibrateSensor_mAStep = Convert.ToInt16(reader.GetAttribute("CalibrateSensor_mAStep"));
                            ServiceSetup.CalibrateCollimator_kV = Convert.ToInt16(reader.GetAttribute("CalibrateCollimator_kV"));
                            ServiceSetup.CalibrateCollimator_mA = Convert.ToInt16(reader.GetAttribute("CalibrateCollimator_mA"));
                            ServiceSetup.VerifyAdjustCollimator_kV = Convert.ToInt16(reader.GetAttribute("VerifyAdjustCollimator_kV"));
                            ServiceSetup.VerifyAdjustCollimator_mA = Convert.ToInt16(reader.GetAttribute("VerifyAdjustCollimator_mA"));
                        }
                    }

                    // Reached only after the whole file has been read without an exception.
                    reader.Close();
                }
            }
            catch
            {
            }
        }// End Public Load

        /// <summary>
        /// General Module Configuration Definition
        /// </summary>
        public static class General
        {
            /// <summary>
            /// These initializers hold until Load assigns other values, and they remain in effect
            /// when no file exists. Language starts as en-US and version as an empty string.
            /// </summary>
            private static bool slidingControls = true;
            private static bool spineCompensation = true;
            private static bool displayDosage = false;
            private static string version = "";
            private static string language = "en-US";

            /// <summary>
            /// Sliding Controls
            /// </summary>
            public static bool SlidingControls
            {
                get { return slidingControls; }
                set { slidingControls = value; }
            }

            /// <summary>
            /// Head Tilt
            /// </summary>
            public static bool SpineCompensation
            {
                get { return spineCompensation; }
                set { spineCompensation = value; }
            }

            /// <summary>
            /// ControlModule DisplayDosage
            /// </summary>
            public static bool DisplayDosage
            {
                get { return displayDosage; }
                set { displayDosage = value; }
            }

            /// <summary>
            /// Version 
            /// </summary>
            public static string Version
            {
                get { return version; }
                set { version = value; }
            }

            /// <summary>
            /// Patient Name 
            /// </summary>
            public static string PatientName
            {
                // PatientName and ClinicName are auto-properties that start as null and are
                // neither saved nor loaded by this class.
                get;
                set;
            }

            /// <summary>
            /// Clinic Name 
            /// </summary>
            public static string ClinicName
            {
                get;
                set;
            }

            /// <summary>
            /// Language 
            /// </summary>
            public static string Language
            {
                get { return language; }
                set { language = value; }
            }

        }

        /// <summary>
        /// Module Profiles Definition
        /// </summary>
        public static class ProfileProperties
        {
            /// <summary>
            /// Default panoramic kV steps down with patient size: 78, 74, 70 and 66 for large
            /// adult, adult, small adult and pedo. mA is 10, except 8 for pedo, and every jaw shape
            /// defaults to Normal. Nothing in this class checks these defaults or loaded values
            /// against VoltageLimits.
            /// </summary>
            private static int largeAdult_kV = 78;
            private static int largeAdult_mA = 10;
            private static JawType largeAdult_JawShape = JawType.Normal;

            private static int adult_kV = 74;
            private static int adult_mA = 10;
            private static JawType adult_JawShape = JawType.Normal;

            private static int smallAdult_kV = 70;
            private static int smallAdult_mA = 10;
            private static JawType smallAdult_JawShape = JawType.Normal;

            private static int pedo_kV = 66;
            private static int pedo_mA = 8;
            private static JawType pedo_JawShape = JawType.Normal;

            /// <summary>
            /// TMJ defaults run lower in kV, from 70 down to 62, with mA of 12, 10, 8 and 8. The
            /// pedo TMJ value of 62 is below the panoramic Min_kV of 64 but above the TMJ floor of
            /// 54.
            /// </summary>
            private static int largeAdult_kV_TMJ = 70;
            private static int largeAdult_mA_TMJ = 12;

            private static int adult_kV_TMJ = 68;
            private static int adult_mA_TMJ = 10;

            private static int smallAdult_kV_TMJ = 64;
            private static int smallAdult_mA_TMJ = 8;

            private static int pedo_kV_TMJ = 62;
            private static int pedo_mA_TMJ = 8;


            /// <summary>
            /// Current Large Adult Voltage (kV)
            /// </summary>
            public static int LargeAdult_kV
            {
                get { return largeAdult_kV; }
                set { largeAdult_kV = value; }
            }

            /// <summary>
            /// Current Large Adult Amperage (mA)
            /// </summary>
            public static int LargeAdult_mA
            {
                get { return largeAdult_mA; }
                set { largeAdult_mA = value; }
            }

            /// <summary>
            /// Current Large Adult Jaw Shape
            /// </summary>
            public static JawType LargeAdult_JawShape
            {
                get { return largeAdult_JawShape; }
                set { largeAdult_JawShape = value; }
            }

            /// <summary>
            /// Current Adult Voltage (kV)
            /// </summary>
            public static int Adult_kV
            {
                get { return adult_kV; }
                set { adult_kV = value; }
            }

            /// <summary>
            /// Current Adult Amperage (mA)
            /// </summary>
            public static int Adult_mA
            {
                get { return adult_mA; }
                set { adult_mA = value; }
            }

            /// <summary>
            /// Current Adult Jaw Shape
            /// </summary>
            public static JawType Adult_JawShape
            {
                get { return adult_JawShape; }
                set { adult_JawShape = value; }
            }

            /// <summary>
            /// Current Small Adult Voltage (kV)
            /// </summary>
            public static int SmallAdult_kV
            {
                get { return smallAdult_kV; }
                set { smallAdult_kV = value; }
            }

            /// <summary>
            /// Current Small Adult Amperage (mA)
            /// </summary>
            public static int SmallAdult_mA
            {
                get { return smallAdult_mA; }
                set { smallAdult_mA = value; }
            }

            /// <summary>
            /// Current Small Adult Jaw Shape
            /// </summary>
            public static JawType SmallAdult_JawShape
            {
                get { return smallAdult_JawShape; }
                set { smallAdult_JawShape = value; }
            }

            /// <summary>
            /// Current Pediatric Voltage (kV)
            /// </summary>
            public static int Pedo_kV
            {
                get { return pedo_kV; }
                set { pedo_kV = value; }
            }

            /// <summary>
            /// Current Pediatric Amperage (mA)
            /// </summary>
            public static int Pedo_mA
            {
                get { return pedo_mA; }
                set { pedo_mA = value; }
            }

            /// <summary>
            /// Current Pediatric Jaw Shape
            /// </summary>
            public static JawType Pedo_JawShape
            {
                get { return pedo_JawShape; }
                set { pedo_JawShape = value; }
            }

            /// <summary>
            /// Current Large Adult TMJ Voltage (kV)
            /// </summary>
            public static int LargeAdult_kV_TMJ
            {
                get { return largeAdult_kV_TMJ; }
                set { largeAdult_kV_TMJ = value; }
            }

            /// <summary>
            /// Current Large Adult TMJ Amperage (mA)
            /// </summary>
            public static int LargeAdult_mA_TMJ
            {
                get { return largeAdult_mA_TMJ; }
                set { largeAdult_mA_TMJ = value; }
            }


            /// <summary>
            /// Current Adult TMJ Voltage (kV)
            /// </summary>
            public static int Adult_kV_TMJ
            {
                get { return adult_kV_TMJ; }
                set { adult_kV_TMJ = value; }
            }

            /// <summary>
            /// Current Adult TMJ Amperage (mA)
            /// </summary>
            public static int Adult_mA_TMJ
            {
                get { return adult_mA_TMJ; }
                set { adult_mA_TMJ = value; }
            }

            /// <summary>
            /// Current Small Adult TMJ Voltage (kV)
            /// </summary>
            public static int SmallAdult_kV_TMJ
            {
                get { return smallAdult_kV_TMJ; }
                set { smallAdult_kV_TMJ = value; }
            }

            /// <summary>
            /// Current Small Adult TMJ Amperage (mA)
            /// </summary>
            public static int SmallAdult_mA_TMJ
            {
                get { return smallAdult_mA_TMJ; }
                set { smallAdult_mA_TMJ = value; }
            }

            /// <summary>
            /// Current Pediatric TMJ Voltage (kV)
            /// </summary>
            public static int Pedo_kV_TMJ
            {
                get { return pedo_kV_TMJ; }
                set { pedo_kV_TMJ = value; }
            }

            /// <summary>
            /// Current Pediatric TMJ Amperage (mA)
            /// </summary>
            public static int Pedo_mA_TMJ
            {
                get { return pedo_mA_TMJ; }
                set { pedo_mA_TMJ = value; }
            }
        }

        /// <summary>
        /// Voltage Limit Definition
        /// </summary>
        public static class VoltageLimits
        {
            /// <summary>
            /// The defaults equal the clamp values Load applies: 64 to 84 kV and 4 to 14 mA for
            /// panoramic, and 54 to 84 kV and 4 to 14 mA for TMJ.
            /// </summary>
            private static int max_kV = 84;
            private static int max_mA = 14;
            private static int min_kV = 64;
            private static int min_mA = 4;

            private static int max_kV_TMJ = 84;
            private static int max_mA_TMJ = 14;
            private static int min_kV_TMJ = 54;
            private static int min_mA_TMJ = 4;

            /// <summary>
            /// Maximum Voltage (kV) 
            /// </summary>
            public static int Max_kV
            {
                // The setters accept any int. Load assigns through them and then reads back
                // through the getters to clamp, so the clamp always sees the freshly loaded value.
                get { return max_kV; }
                set { max_kV = value; }
            }

            /// <summary>
            /// Maximum Amperage (mA) 
            /// </summary>
            public static int Max_mA
            {
                get { return max_mA; }
                set { max_mA = value; }
            }

            /// <summary>
            /// Minimum Voltage (kV) 
            /// </summary>
            public static int Min_kV
            {
                get { return min_kV; }
                set { min_kV = value; }
            }

            /// <summary>
            /// Minimum Amperage (mA) 
            /// </summary>
            public static int Min_mA
            {
                get { return min_mA; }
                set { min_mA = value; }
            }

            /// <summary>
            /// Maximum Voltage TMJ Mode (kV) 
            /// </summary>
            public static int Max_kV_TMJ
            {
                get { return max_kV_TMJ; }
                set { max_kV_TMJ = value; }
            }

            /// <summary>
            /// Maximum Amperage TMJ Mode (mA) 
            /// </summary>
            public static int Max_mA_TMJ
            {
                get { return max_mA_TMJ; }
                set { max_mA_TMJ = value; }
            }

            /// <summary>
            /// Minimum Voltage TMJ Mode (kV) 
            /// </summary>
            public static int Min_kV_TMJ
            {
                get { return min_kV_TMJ; }
                set { min_kV_TMJ = value; }
            }

            /// <summary>
            /// Minimum Amperage TMJ Mode (mA) 
            /// </summary>
            public static int Min_mA_TMJ
            {
                get { return min_mA_TMJ; }
                set { min_mA_TMJ = value; }
            }


        }

        /// <summary>
        /// Acquisition Setup Definition
        /// </summary>
        public static class AcquisitionSetup
        {
            /// <summary>
            /// All five segments start enabled. The default projection is StandardPAN for an Adult
            /// patient with a Normal jaw, and kvIndex 74 and maIndex 10 equal the Adult_kV and
            /// Adult_mA profile defaults.
            /// </summary>
            private static bool segment1 = true;
            private static bool segment2 = true;
            private static bool segment3 = true;
            private static bool segment4 = true;
            private static bool segment5 = true;
            private static ProjectionType projection = ProjectionType.StandardPAN;
            private static JawType jawShape = JawType.Normal;
            private static PatientType patientSize = PatientType.Adult;
            private static int kvIndex = 74;
            private static int maIndex = 10;

            /// <summary>
            /// Define if Segment with Upper Molar
            /// </summary>
            public static bool Segment1
            {
                get { return segment1; }
                set { segment1 = value; }
            }

            /// <summary>
            /// Define if Segment with Maxillary Sextant
            /// </summary>
            public static bool Segment2
            {
                get { return segment2; }
                set { segment2 = value; }
            }

            /// <summary>
            /// Define if Segment with Upper Molar
            /// </summary>
            public static bool Segment3
            {
                get { return segment3; }
                set { segment3 = value; }
            }

            /// <summary>
            /// Define if Segment with Mandibular Molar
            /// </summary>
            public static bool Segment4
            {
                get { return segment4; }
                set { segment4 = value; }
            }

            /// <summary>
            /// Define if Segment with Mandibular Ramus
            /// </summary>
            public static bool Segment5
            {
                get { return segment5; }
                set { segment5 = value; }
            }

            /// <summary>
            /// Projection Type
            /// </summary>
            public static ProjectionType Projection
            {
                get { return projection; }
                set { projection = value; }
            }

            /// <summary>
            /// Jaw Shape Type
            /// </summary>
            public static JawType JawShape
            {
                get { return jawShape; }
                set { jawShape = value; }
            }

            /// <summary>
            /// Patient Size Type
            /// </summary>
            public static PatientType PatientSize
            {
                get { return patientSize; }
                set { patientSize = value; }
            }

            /// <summary>
            /// kV Index
            /// </summary>
            public static int KVIndex
            {
                get { return kvIndex; }
                set { kvIndex = value; }
            }

            /// <summary>
            /// mA Index
            /// </summary>
            public static int MAIndex
            {
                get { return maIndex; }
                set { maIndex = value; }
            }
        }

        /// <summary>
        /// Service Setup Definition
        /// </summary>
        public static class ServiceSetup
        {
            /// <summary>
            /// Sensor calibration starts at 64 kV and 4 mA, the panoramic floor values, with a 2 mA
            /// step. Collimator calibration and verification both start at 72 kV and 4 mA.
            /// </summary>
            private static int calibrateSensor_kV = 64;
            private static int calibrateSensor_mA = 4;
            private static int calibrateSensor_StepmA = 2;
            private static int calibrateCollimator_kV = 72;
            private static int calibrateCollimator_mA = 4;
            private static int verifyAdjustCollimator_kV = 72;
            private static int verifyAdjustCollimator_mA = 4;

            /// <summary>
            /// Calibrate Sensor Voltage (kV)
            /// </summary>
            public static int CalibrateSensor_kV
            {
                get { return calibrateSensor_kV; }
                set { calibrateSensor_kV = value; }
            }

            /// <summary>
            /// Calibrate Sensor Current (mA)
            /// </summary>
            public static int CalibrateSensor_mA
            {
                get { return calibrateSensor_mA; }
                set { calibrateSensor_mA = value; }
            }

            /// <summary>
            /// Calibrate Sensor Step Current (mA)
            /// </summary>
            public static int CalibrateSensor_mAStep
            {
                get { return calibrateSensor_StepmA; }
                set { calibrateSensor_StepmA = value; }
            }

            /// <summary>
            /// Calibrate Collimator Voltage (kV)
            /// </summary>
            public static int CalibrateCollimator_kV
            {
                get { return calibrateCollimator_kV; }
                set { calibrateCollimator_kV = value; }
            }

            /// <summary>
            /// Calibrate Collimator Current (mA)
            /// </summary>
            public static int CalibrateCollimator_mA
            {
                get { return calibrateCollimator_mA; }
                set { calibrateCollimator_mA = value; }
            }

            /// <summary>
            /// Verify or Adjust Collimator Voltage (kV)
            /// </summary>
            public static int VerifyAdjustCollimator_kV
            {
                get { return verifyAdjustCollimator_kV; }
                set { verifyAdjustCollimator_kV = value; }
            }

            /// <summary>
            /// Verify or Adjust Collimator Current (mA)
            /// </summary>
            public static int VerifyAdjustCollimator_mA
            {
                get { return verifyAdjustCollimator_mA; }
                set { verifyAdjustCollimator_mA = value; }
            }
        }


    }
}
