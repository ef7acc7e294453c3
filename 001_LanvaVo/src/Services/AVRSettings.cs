/*
 * Holds one AVR programming profile: which image files to write (flash program, bootloader,
 * EEPROM), the fuse and lock-bit strings, per-step enable flags, the interface, its clock and the
 * processor, plus localized name and title lists and descriptive metadata. Every setter compares
 * the old and new value and returns early when nothing changed. Otherwise it stores the value and
 * calls NotifyChanged with the property's name, so bound views refresh only on real changes.
 * Setting one of the three path properties also rebuilds the matching FileSourceInfo property.
 * AvrProgrammer.Program checks and reads those derived objects when deciding which images to
 * write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LanvaVo.Services
{
    /// <summary>
    /// [Serializable] binary serialization stores fields directly, so ProgramInfo and the other
    /// derived objects are restored without the path setters running, and their types must be
    /// serializable as well.
    /// </summary>
    [Serializable]
    public class AVRSettings : NotifyPropertyChangedBase
    {
        private string selectedTool;
        private string programPath;
        private string bootloaderPath;
        private string eeprompath;
        private List<LanguageItem> nameTexts;

        private List<LanguageItem> titleTexts;

        private List<CompatibleDevice> applicableTo;

        private string name;

        private string title;

        /// <summary>
        /// Derived from programPath by the ProgramPath setter; it stays in step with the path only
        /// when the path is assigned through that property.
        /// </summary>
        private FileSourceInfo programInfo;

        private FileSourceInfo bootloaderInfo;

        private FileSourceInfo eepromInfo;
        /// <summary>
        /// Fuse and lock-bit values are kept as raw strings; AvrProgrammer strips shell characters
        /// from them and upper-cases them before passing them on.
        /// </summary>
        private string fuses;
        private string lockbit;
        /// <summary>
        /// Per-step switches; each step in AvrProgrammer.Program also needs its data before it
        /// runs: a non-empty string, or a FileSourceInfo whose IsOK is true.
        /// </summary>
        private bool programFLASH;
        private bool programEEPROM;
        private bool programBootloader;
        private bool programFUSES;
        private bool programLOCK;
        private string selectedInterface;
        /// <summary>
        /// Clock text passed as atprogram's -cl option for the flash, EEPROM and bootloader writes;
        /// when null or empty, 125khz is used instead.
        /// </summary>
        private string interfaceFreq;

        private string programAddress;

        private string bootloaderAddress;
        private string selectedProcessor;
        private string groupName;

        private string releaseNote;

        private Firmware firmware;
        /// <summary>
        /// Returns the Value of the first item whose LangName matches exactly, else the first item
        /// of any language, and null only when the collection is empty. Example: items en "Board"
        /// and de "Platine", asked for "fr", give "Board".
        /// </summary>
        string GetLangValue(ICollection<LanguageItem> collection, string langName)
        {
            var item = collection.FirstOrDefault(i => i.LangName == langName) ?? collection.FirstOrDefault();
            if (item == null)
            {
                return null;
            }
            return item.Value;
        }
        /// <summary>
        /// List&lt;T&gt; does not override Equals, so this is reference equality: mutating the
        /// existing list or assigning the same instance raises no notification; only assigning a
        /// different list does.
        /// </summary>
        public List<LanguageItem> NameTexts
        {
            get => nameTexts;

            set
            {
                if (Equals(nameTexts, value))
                {
                    return;
                }

                nameTexts = value;
                NotifyChanged("NameTexts");
            }
        }

        public List<LanguageItem> TitleTexts
        {
            get => titleTexts;

            set
            {
                if (Equals(titleTexts, value))
                {
                    return;
                }

                titleTexts = value;
                NotifyChanged("TitleTexts");
            }
        }

        public List<CompatibleDevice> ApplicableTo
        {
            get => applicableTo;

            set
            {
                if (Equals(applicableTo, value))
                {
                    return;
                }

                applicableTo = value;
                NotifyChanged("ApplicableTo");
            }
        }

        /// <summary>
        /// Ordinal comparison is case-sensitive, so a value that differs only in case still counts
        /// as a change and notifies.
        /// </summary>
        public string Name
        {
            get => name;

            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                NotifyChanged("Name");
            }
        }

        public string Title
        {
            get => title;

            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                NotifyChanged("Title");
            }
        }

        /// <summary>
        /// The path notification is raised before ProgramInfo is rebuilt; the assignment goes
        /// through ProgramInfo's own setter, so a second notification follows whenever the new
        /// object differs from the stored one by Equals.
        /// </summary>
        public string ProgramPath
        {
            get => programPath;

            set
            {
                if (string.Equals(programPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                programPath = value;
                NotifyChanged("ProgramPath");
                ProgramInfo = FileSourceInfo.Create(value);
            }
        }


        /// <summary>
        /// Same pattern as ProgramPath, feeding BootloaderInfo.
        /// </summary>
        public string BootloaderPath
        {
            get => bootloaderPath;

            set
            {
                if (string.Equals(bootloaderPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                bootloaderPath = value;
                NotifyChanged("BootloaderPath");
                BootloaderInfo = FileSourceInfo.Create(value);
            }
        }


        /// <summary>
        /// Same pattern as ProgramPath, feeding EEPROMInfo.
        /// </summary>
        public string EEPROMPath
        {
            get => eeprompath;

            set
            {
                if (string.Equals(eeprompath, value, StringComparison.Ordinal))
                {
                    return;
                }

                eeprompath = value;
                NotifyChanged("EEPROMPath");
                EEPROMInfo = FileSourceInfo.Create(value);
            }
        }

        /// <summary>
        /// Hidden tells designer serialization to skip this property; it is rebuilt whenever
        /// ProgramPath is set, and Program reads IsOK and FullName from it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FileSourceInfo ProgramInfo
        {
            get => programInfo;

            set
            {
                if (Equals(programInfo, value))
                {
                    return;
                }

                programInfo = value;
                NotifyChanged("ProgramInfo");
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FileSourceInfo BootloaderInfo
        {
            get => bootloaderInfo;

            set
            {
                if (Equals(bootloaderInfo, value))
                {
                    return;
                }

                bootloaderInfo = value;
                NotifyChanged("BootloaderInfo");
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FileSourceInfo EEPROMInfo
        {
            get => eepromInfo;

            set
            {
                if (Equals(eepromInfo, value))
                {
                    return;
                }

                eepromInfo = value;
                NotifyChanged("EEPROMInfo");
            }
        }
        /// <summary>
        /// Written by AvrProgrammer with -fs --values only when ProgramFUSES is also true; an empty
        /// string skips the fuse step whatever the flag says.
        /// </summary>
        public string FUSES

        {
            get => fuses;

            set
            {
                if (string.Equals(fuses, value, StringComparison.Ordinal))
                {
                    return;
                }

                fuses = value;
                NotifyChanged("FUSES");
            }
        }


        /// <summary>
        /// Written with -lb --values as the very last step, only when ProgramLOCK is true and the
        /// string is non-empty.
        /// </summary>
        public string LOCKBIT
        {
            get => lockbit;

            set
            {
                if (string.Equals(lockbit, value, StringComparison.Ordinal))
                {
                    return;
                }

                lockbit = value;
                NotifyChanged("LOCKBIT");
            }
        }


        /// <summary>
        /// Value-type comparison: only a real flip of the flag raises the notification.
        /// </summary>
        public bool ProgramFLASH
        {
            get => programFLASH;
            set
            {
                if (programFLASH == value)
                {
                    return;
                }

                programFLASH = value;
                NotifyChanged("ProgramFLASH");
            }
        }

        public bool ProgramEEPROM
        {
            get => programEEPROM;
            set
            {
                if (programEEPROM == value)
                {
                    return;
                }

                programEEPROM = value;
                NotifyChanged("ProgramEEPROM");
            }
        }

        public bool ProgramBootloader
        {
            get => programBootloader;
            set
            {
                if (programBootloader == value)
                {
                    return;
                }

                programBootloader = value;
                NotifyChanged("ProgramBootloader");
            }
        }

        public bool ProgramFUSES
        {
            get => programFUSES;
            set
            {
                if (programFUSES == value)
                {
                    return;
                }

                programFUSES = value;
                NotifyChanged("ProgramFUSES");
            }
        }

        public bool ProgramLOCK
        {
            get => programLOCK;
            set
            {
                if (programLOCK == value)
                {
                    return;
                }

                programLOCK = value;
                NotifyChanged("ProgramLOCK");
            }
        }
        /// <summary>
        /// Passed to atprogram as the -i argument; SelectedProcessor goes to -d.
        /// </summary>
        public string SelectedInterface
        {
            get => selectedInterface;
            set
            {
                if (string.Equals(selectedInterface, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedInterface = value;
                NotifyChanged("SelectedInterface");
            }
        }

        public string InterfaceFreq
        {
            get => interfaceFreq;

            set
            {
                if (string.Equals(interfaceFreq, value, StringComparison.Ordinal))
                {
                    return;
                }

                interfaceFreq = value;
                NotifyChanged("InterfaceFreq");
            }
        }


        public string ProgramAddress
        {
            get => programAddress;

            set
            {
                if (string.Equals(programAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                programAddress = value;
                NotifyChanged("ProgramAddress");
            }
        }


        public string BootloaderAddress
        {
            get => bootloaderAddress;

            set
            {
                if (string.Equals(bootloaderAddress, value, StringComparison.Ordinal))
                {
                    return;
                }

                bootloaderAddress = value;
                NotifyChanged("BootloaderAddress");
            }
        }
        public string SelectedProcessor
        {
            get => selectedProcessor;
            set
            {
                if (string.Equals(selectedProcessor, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedProcessor = value;
                NotifyChanged("SelectedProcessor");
            }
        }

        public string GroupName
        {
            get => groupName;

            set
            {
                if (string.Equals(groupName, value, StringComparison.Ordinal))
                {
                    return;
                }

                groupName = value;
                NotifyChanged("GroupName");
            }
        }


        public string ReleaseNote
        {
            get => releaseNote;

            set
            {
                if (string.Equals(releaseNote, value, StringComparison.Ordinal))
                {
                    return;
                }

                releaseNote = value;
                NotifyChanged("ReleaseNote");
            }
        }


        /// <summary>
        /// Compared with object.Equals, so whether a reassignment notifies depends on the equality
        /// that Firmware defines.
        /// </summary>
        public Firmware Firmware
        {
            get => firmware;

            set
            {
                if (Equals(firmware, value))
                {
                    return;
                }

                firmware = value;
                NotifyChanged("Firmware");
            }
        }

        /// <summary>
        /// Starts both language lists empty rather than null, so GetLangValue can run on them
        /// before any text is added; ApplicableTo and the file info objects stay null until
        /// assigned. These assignments go through the setters and raise notifications.
        /// </summary>
        public AVRSettings()
        {
            NameTexts = new List<LanguageItem>();
            TitleTexts = new List<LanguageItem>();
        }


    }
}
