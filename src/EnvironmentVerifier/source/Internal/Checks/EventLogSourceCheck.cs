/*
 * Checks, during administrative runs, that the custom log and the Application log each have a
 * Retention registry value, and that the required event log sources are registered under the
 * custom log. DoExecute first runs CheckOverflowPolicy for both logs. It then checks two
 * hard-coded sources, plus every source listed in an XML manifest embedded in the assembly, which
 * EventLogSources deserializes into EventLogSource entries. Every check runs even after an earlier
 * one fails, so the details list every problem. One shared flag then chooses between a pass result
 * and a fail result that carries an EventLogSourceFixer requiring elevation.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Xml.Serialization;
using Sage.Diagnostics;
using Microsoft.Win32;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
	/// <summary>
	/// EventLogSource
	/// </summary>
    [ExecutionContextCondition(ExecutionContext.Admin)]
    internal sealed class EventLogSourceCheck : SystemCheck
    {
        public EventLogSourceCheck()
            : base(Strings.EventLogSourceCheckTitle)
        {
        }

        protected override ISystemCheckResult DoExecute()
        {
			// Stays true only if no check below finds a problem. A failing branch clears it but
			// does not return, so the later checks still run and add their own detail lines.
			bool checksPass = true;

			if(!CheckOverflowPolicy("Sage"))
			{
				// Report the item.
				base.AddDetailsItem(string.Format(Strings.EventLogOverflowPolicyNotSet,
					"Sage")
					);

				checksPass = false;
			}

			if (!CheckOverflowPolicy("Application"))
			{
				// Report the item.
				base.AddDetailsItem(string.Format(Strings.EventLogOverflowPolicyNotSet,
					"Application")
					);

				checksPass = false;
			}

			// A source passes only if it exists and LogNameFromSourceName maps it to the custom
			// log. A source registered under another log gets a different message from one that is
			// missing.
			if (EventLogger.EventLogSourceExists("Sage", "Sage.Diagnostics"))
            {
                //Source 'Sage.Diagnostics' already exists."
                string logName = EventLogger.LogNameFromSourceName("Sage.Diagnostics");
                if (logName != "Sage")
                {
                    //Event Log Source "{0}" is not part of "{1}" Event Log
                    base.AddDetailsItem(string.Format(Strings.EventLogSourceNotPartOfSageLog,
                        "Sage", "Sage.Diagnostics"));
					checksPass = false;
                }
            }
            else
            {
                //Event Log Source "{0}" does not exist
                base.AddDetailsItem(string.Format(Strings.EventLogSourceDoesNotExist,
                    "Sage.Diagnostics"));
				checksPass = false;
            }

            if (EventLogger.EventLogSourceExists("Sage", "Sage.Diagnostics.Exception"))      
            {
                //Source 'Sage.Diagnostics.Exception' already exists."
                string logName = EventLogger.LogNameFromSourceName("Sage.Diagnostics.Exception");
                if (logName != "Sage")
                {
                    //Event Log Source "{0}" is not part of "{1}" Event Log
                    base.AddDetailsItem(string.Format(Strings.EventLogSourceNotPartOfSageLog,
                        "Sage", "Sage.Diagnostics.Exception"));
					checksPass = false;
                }
            }
            else
            {
                //Event Log Source "{0}" does not exist
                base.AddDetailsItem(string.Format(Strings.EventLogSourceDoesNotExist,
                    "Sage.Diagnostics.Exception"));
				checksPass = false;
            }

			// The parameterless overload reads the source list from an embedded resource rather
			// than a file, so the list is fixed when the assembly is built. An empty list adds no
			// checks.
			EventLogSources eventLogSources = EventLogSources.DeSerialize();
			foreach (EventLogSource source in eventLogSources.EventLogSourceList)
			{
				if (EventLogger.EventLogSourceExists("Sage", source.Name))
				{
					string logName = EventLogger.LogNameFromSourceName(source.Name);
					if (logName != "Sage")
					{
						//Event Log Source "{0}" is not part of "{1}" Event Log
						base.AddDetailsItem(string.Format(Strings.EventLogSourceNotPartOfSageLog, "Sage", source.Name));
						checksPass = false;
					}
				}
				else
				{
					//Event Log Source "{0}" does not exist
					base.AddDetailsItem(string.Format(Strings.EventLogSourceDoesNotExist,
						source.Name));
					checksPass = false;
				}
			}

			// On success the pass text is added to the details and also used as the result
			// summary, so a passing run still shows one detail line.
			if (checksPass)
			{
				base.AddDetailsItem(Strings.EventLogSourceCheckPassed);

				return SystemCheckResult.CreatePassResult(this,
					Strings.EventLogSourceCheckPassed);
			}

			// APPLY FIX OPTION
			ProblemFixerInfo fixerInfo = new ProblemFixerInfo(typeof(EventLogSourceFixer), ElevationRequirement.ElevationRequired, AutoFixBehavior.Activated);

			// The fail result carries the EventLogSourceFixer entry built just above, marked as
			// needing elevation and set to activate automatically. No arguments are added to it,
			// so it is given no list of the logs or sources that failed.
			return SystemCheckResult.CreateFailResult(this,
				Strings.EventLogSourceCheckFailed, new SystemCheckFailureInfo(fixerInfo));
        }

		/// <summary>
		/// Returns true only when the log's key exists under the EventLog service key and has a
		/// Retention value of any content. A missing key, a missing value, or any exception while
		/// opening or reading yields false. Example: "Application" opens
		/// SYSTEM\CurrentControlSet\Services\EventLog\Application under HKLM.
		/// </summary>
		public bool CheckOverflowPolicy(string logName)
		{
			bool retVal = false;

			try
			{
				string keyname = string.Format("SYSTEM\\CurrentControlSet\\Services\\EventLog\\{0}",logName);

				RegistryKey logKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyname);
				
				if (logKey != null)
				{
					//opened correctly
					//now see if there is an entry for Retention
					if (logKey.GetValue("Retention") != null)
					{
						retVal = true;
					}
					logKey.Close();
				}
			}
			catch
			{}

			return retVal;
		}
    }

	// This is the Root Element of the Xml 
	[XmlRoot]
	public class EventLogSources
	{
		private ArrayList _eventLogSourceList;
		public EventLogSources()
		{
			this._eventLogSourceList = new ArrayList();
		}

		/// <summary>
		/// Tells XmlSerializer to write and read each element of the untyped ArrayList as an
		/// EventLogSource. Without it, the element type is unknown to the serializer.
		/// </summary>
		[XmlArrayItem(Type=typeof(EventLogSource))]
		public ArrayList EventLogSourceList
		{
			get
			{
				return _eventLogSourceList;
			}
            set
            {
                _eventLogSourceList = value;
            }
		}

		/// <summary>
		/// Serialize The Object into Xml
		/// </summary>		
		public void Serialize(string xmlFileName) 
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(EventLogSources));
			// Encoding.Default uses the machine's current ANSI code page, so the file's encoding
			// depends on where it was written.
			XmlTextWriter writer = new XmlTextWriter(xmlFileName, System.Text.Encoding.Default);
			xmlSerializer.Serialize(writer, this);
			writer.Close();
		}

		public static EventLogSources DeSerialize( string xmlFileName ) 
		{
			XmlSerializer xmlSerializer = new XmlSerializer( typeof( EventLogSources ) );
			XmlTextReader reader = new XmlTextReader(xmlFileName);
			EventLogSources eventLogSources;
			try
			{
				// With no XmlResolver, the reader does not resolve external DTDs or entity
				// references while reading the file.
				reader.XmlResolver = null;
				eventLogSources = (EventLogSources) xmlSerializer.Deserialize( reader );
			}
			finally
			{
				// The finally block closes the file even when Deserialize throws, for example on a
				// root element that does not match.
				reader.Close();
			}

            return eventLogSources;
		}

        public static EventLogSources DeSerialize()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(EventLogSources));
            // The resource name comes from Strings.EventLogSourcesXml. If no resource has that
            // name, GetManifestResourceStream returns null and the StreamReader constructor throws
            // ArgumentNullException.
            StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(Strings.EventLogSourcesXml));
            EventLogSources eventLogSources = (EventLogSources)xmlSerializer.Deserialize(reader);
            reader.Close();
            return eventLogSources;
        }
	}

	/// <summary>
	/// A single event log source entry.
	/// </summary>
	public class EventLogSource
	{
		private string _name;
		
		public EventLogSource()
		{
			// An item element with no Name attribute keeps this default instead of null.
			this._name = string.Empty;
		}
		
		/// <summary>
		/// Name is read and written as an attribute of each item element, not as a child element.
		/// </summary>
		[XmlAttribute]
		public string Name
		{
			get{ return _name; }
			set{ _name = value; }
		}	
	}
}
