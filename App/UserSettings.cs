/*
 * Holds per-user launch, trial, activation, popup and version state as an XML document with root
 * element Settings. It keeps one shared instance tied to the SettingsSaverBase that last loaded or
 * saved it. Nullable dates and the Version are not serialized directly; string surrogate
 * properties convert them to and from text and turn unreadable text into null instead of failing.
 * Load returns the cached instance unless a different saver is given or nothing is cached yet, and
 * Save makes the saved object the shared instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Common.Core.Serialization;
using System.Xml.Schema;

namespace App
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    [XmlRoot("Settings")]
    public sealed class UserSettings
    {
        private DateTime? lastLaunchDate;        
        private DateTime? lastUpdateCheckDate;
        private Version programVersion;
        /// <summary>
        /// Shared singleton and the saver behind it; being static, neither is written to the XML.
        /// </summary>
        private static UserSettings instance;
        private static SettingsSaverBase currentSettingsSaver;

        /// <summary>
        /// Trial is allowed and not yet activated by default; when XmlSerializer creates the
        /// object, elements missing from the file keep these values.
        /// </summary>
        public UserSettings()
        {
            this.AllowTrial = true;
            this.TrialActivated = false;
        }

        #region Properties

        [XmlElement]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Boolean DontShowW2Popups
        {
            get
            {
                return dontShowW2Popups;
            }

            set
            {
                dontShowW2Popups = value;
            }
        }
        private Boolean dontShowW2Popups;


        [XmlElement]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Boolean FirstW2PopupShown
        {
            get
            {
                return firstW2PopupShown;
            }

            set
            {
                firstW2PopupShown = value;
            }
        }
        private Boolean firstW2PopupShown;


        [XmlElement]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Boolean SecondW2PopupShown
        {
            get
            {
                return secondW2PopupShown;
            }

            set
            {
                secondW2PopupShown = value;
            }
        }
        private Boolean secondW2PopupShown;


        /// <summary>
        /// Starts as null, and XmlSerializer omits a null string, so a null key writes no element.
        /// </summary>
        [XmlElement]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String LastActivatedKey
        {
            get
            {
                return lastActivatedKey;
            }

            set
            {
                lastActivatedKey = value;
            }
        }
        private String lastActivatedKey;


        [XmlElement]
        public Boolean AllowTrial
        {
            get
            {
                return allowTrial;
            }

            set
            {
                allowTrial = value;
            }
        }
        private Boolean allowTrial;


        [XmlElement]
        public Boolean TrialActivated
        {
            get
            {
                return trialActivated;
            }

            set
            {
                trialActivated = value;
            }
        }
        private Boolean trialActivated;

        #endregion

        #region DateTime Properties

        /// <summary>
        /// Not serialized itself; LastLaunchTime carries it in the XML.
        /// </summary>
        [XmlIgnore]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public DateTime? LastLaunchDate
        {
            get
            {
                return lastLaunchDate;
            }

            set
            {
                lastLaunchDate = value;
            }
        }

        /// <summary>
        /// Written in the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, which drops fractional seconds
        /// and any time zone marker, so a Utc or Local kind is not kept across a save and load.
        /// </summary>
        [XmlElement("LastLaunchTime")]
        public String LastLaunchTime
        {
            get
            {
                // Returning null leaves the element out of the file, so on load this setter is
                // never called and the date stays null.
                if (!LastLaunchDate.HasValue)
                {
                    return null;
                }

                return LastLaunchDate.Value.ToString("s");
            }

            set
            {
                if (value == null)
                {
                    LastLaunchDate = null;

                    return;
                }

                DateTime parsedResult;

                // TryParse uses the current culture, and text it cannot read clears the date
                // instead of raising an error here.
                if (DateTime.TryParse(value, out parsedResult))
                {
                    LastLaunchDate = parsedResult;

                    return;
                }

                LastLaunchDate = null;
            }
        }

        [XmlIgnore]
        public DateTime? LastUpdateCheckDate
        {
            get
            {
                return lastUpdateCheckDate;
            }

            set
            {
                lastUpdateCheckDate = value;
            }
        }

        /// <summary>
        /// Same scheme as LastLaunchTime: "s" text goes out, and null or unparseable text coming in
        /// gives a null date.
        /// </summary>
        [XmlElement("LastUpdateCheckTime")]
        public String LastUpdateCheckTime
        {
            get
            {
                if (!LastUpdateCheckDate.HasValue)
                {
                    return null;
                }

                return LastUpdateCheckDate.Value.ToString("s");
            }

            set
            {
                if (value == null)
                {
                    LastUpdateCheckDate = null;

                    return;
                }

                DateTime parsedResult;

                if (DateTime.TryParse(value, out parsedResult))
                {
                    LastUpdateCheckDate = parsedResult;

                    return;
                }

                LastUpdateCheckDate = null;
            }
        }

        /// <summary>
        /// Version object behind ProgramVersion; excluded from the XML.
        /// </summary>
        [XmlIgnore]
        [SuppressMessage("Microsoft.Performance", "CA1512:UseItemPropertyInsteadOfCountPropertyWhenAvailable")]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Version ProgramVersionInfo
        {
            get
            {
                return programVersion;
            }

            set
            {
                programVersion = value;
            }
        }

        [XmlElement("ProgramVersion")]
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Version.ToString(System.String)")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public String ProgramVersion
        {
            get
            {
                Version version = programVersion;
                if (version != null)
                {
                    return version.ToString();
                }

                return null;
            }

            set
            {
                if (value == null)
                {
                    ProgramVersionInfo = null;

                    return;
                }

                // The Version constructor needs two to four numeric parts: "3.1" parses, while "3"
                // or "3.x" throw and are caught, leaving the version null.
                try
                {
                    ProgramVersionInfo = new Version(value);
                }
                catch
                {
                    ProgramVersionInfo = null;
                }
            }
        }

        #endregion

        #region Other Properties
        /// <summary>
        /// Stored and loaded as-is; this class never changes the count itself.
        /// </summary>
        [XmlElement]
        public int ProgramRunNumber
        {
            get
            {
                return programRunNumber;
            }

            set
            {
                programRunNumber = value;
            }
        }
        private int programRunNumber;


        [XmlElement]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public int SequenticalOfflineLaunchesCount
        {
            get
            {
                return sequenticalOfflineLaunchesCount;
            }

            set
            {
                sequenticalOfflineLaunchesCount = value;
            }
        }
        private int sequenticalOfflineLaunchesCount;

        #endregion

        #region Static

        /// <summary>
        /// Loads the settings and creates singleton instance if needed.
        /// </summary>
        /// <param name="settingsSaver">The settings saver.</param>
        /// <returns>Settings singleton instance.</returns>
        public static UserSettings Load(SettingsSaverBase settingsSaver = null)
        {
            // With no argument, the saver remembered from the last Load, Save or SettingsSaver
            // assignment is used.
            if (settingsSaver == null)
            {
                settingsSaver = currentSettingsSaver;
            }

            // Reloads only when the saver differs from the remembered one or nothing is cached
            // yet. For example, Load(a) reads from a, Load() then returns the cached object, and
            // Load(b) reads again from b and makes b current. With no saver at all, the cached
            // instance, possibly null, is returned unchanged.
            if (settingsSaver != null && (settingsSaver != currentSettingsSaver || UserSettings.instance == null))
            {
                UserSettings.currentSettingsSaver = settingsSaver;
                // The as cast stores null when the saver returns anything other than a
                // UserSettings, replacing any earlier instance.
                UserSettings.instance = settingsSaver.LoadSettings(typeof(UserSettings), null) as UserSettings;
            }

            return UserSettings.instance;
        }

        /// <summary>
        /// Setting this swaps the remembered saver without reloading, so a later Load() with no
        /// argument keeps the cached instance if one exists.
        /// </summary>
        public static SettingsSaverBase SettingsSaver
        {
            get
            {
                return currentSettingsSaver;
            }
            set
            {
                currentSettingsSaver = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Saves the settings with the settings saver.
        /// </summary>
        ///  <param name="settingsSaver">The settings saver.</param>
        ///  <returns><c>true</c> if saved successfully;otherwise<c>false</c> .</returns>
        public Boolean Save(SettingsSaverBase settingsSaver = null)
        {
            if (settingsSaver == null)
            {
                settingsSaver = currentSettingsSaver;
            }

            // This object becomes the shared instance even when no saver is available and false is
            // returned.
            UserSettings.instance = this;

            if (settingsSaver != null)
            {
                // The saver is remembered, so a following Load with the same saver returns this
                // object without reading again.
                UserSettings.currentSettingsSaver = settingsSaver;
                return settingsSaver.SaveSettings(this, null);
            }

            return false;
        }
        #endregion
    }
}
