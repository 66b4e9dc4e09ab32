/*
 * Holds a WMR logger's whole configuration, with the settings of channels A and B as separate
 * objects in Channels. Each property setter compares the new value with the stored one and, only
 * when they differ, passes its own name to SetModified, which adds it once to
 * m_arModifiedProperties; GetModifiedProperties, IsDirty and ChangeAlarmValue all read that list.
 * IsVersion2_11orGreater interprets SoftwareVersion as a number, and CreateXmlDoc uses reflection
 * through AppendSimpleProperties to write this object and then each channel as XML elements.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// Configuration of a WMR logger. Every setter that changes a value records the property's
	/// name, so only modified settings need to be sent to the logger.
	/// </summary>
	public class XiLogWMRLoggerConfig
	{
		#region Class variables
		/// <summary>
		/// String fields start empty rather than null, so a fresh configuration writes empty
		/// elements in CreateXmlDoc and setting "" records no change.
		/// </summary>
		private string		m_strSerialNumber					= "";
		private string		m_strSoftwareVersion				= "";
		private string		m_strHardwareVersion				= "";
		private string		m_strLoggerDescription				= "";
		private string		m_strLoggerFamily					= "";
		private string		m_strSiteName						= "";
		private string		m_strVirtualSiteName				= "";
		private bool		m_blnHasVirtualSite					= false;
		private string		m_strMeterNumberA					= "";
		private string		m_strMeterNumberB					= "";
		private string		m_strHostNumber						= "";
		private string		m_strAlarmNumber					= "";
		private string		m_strPhoneNumber					= "";
		private int			m_intFlowTotalUnits					= 0;
		private bool		m_blnSMSReportFlag					= false;
		/// <summary>
		/// The three DateTime fields start at DateTime.MinValue; the setters compare the full
		/// value, date included, so assigning the same hour and minute on another date still
		/// records a change.
		/// </summary>
		private DateTime	m_dtMinFlowRateWindow				= DateTime.MinValue;
		private int			m_intReportType						= 0;
		private int			m_intFlowRateUnits					= 0;
		private int			m_intSensorType						= 0;
		private DateTime	m_dtMessageTransmitTime				= DateTime.MinValue;
		/// <summary>
		/// Period 0 is TransmitPeriod.MessageTransmitTimePeriod.Hours, so a configuration whose
		/// Period was never set reads as an hourly period.
		/// </summary>
		private int			m_intPeriod							= 0;
		private int			m_intDay							= 0;
		private DateTime	m_dtMessageReceiveTime				= DateTime.MinValue;
		private bool		m_blnEnableSMSReceipt				= false;
		private float		m_fltHighAlarmA						= 0;
		private float		m_fltLowAlarmA						= 0;
		private float		m_fltHighAlarmB						= 0;
		private float		m_fltLowAlarmB						= 0;
		private bool		m_blnEnableHighAlarmA				= false;
		private bool		m_blnEnableLowAlarmA				= false;
		private bool		m_blnEnableHighAlarmB				= false;
		private bool		m_blnEnableLowAlarmB				= false;
		private bool		m_blnCommissioningModeOn			= false;
		private bool		m_blnSyncGSM						= false;
		private int			m_intGMTOffset						= 0;
		/// <summary>
		/// The cable cut trigger is a byte, so only values 0 to 255 can be stored; the XML writer
		/// treats it as a primitive and writes its number.
		/// </summary>
		private byte		m_bytCableCutAlarmTrigger			= 0;
		private string		m_strCableCutAlarmText				= "";
		private string		m_strDoorAlarmText					= "";
		private string		m_strCommisionModeAlarmText			= "";
		/// <summary>
		/// m_arChannels starts empty and the constructor adds nothing, so callers must add channel
		/// A and then channel B before any code casts Channels[0] and Channels[1], as the command
		/// builder does.
		/// </summary>
		private ArrayList	m_arChannels						= new ArrayList();
		/// <summary>
		/// Holds property names in the order of their first change; no member here removes a name,
		/// so IsDirty stays true even after a value is set back to what it was.
		/// </summary>
		private ArrayList	m_arModifiedProperties				= new ArrayList();

		/// <summary>
		/// Properties whose change means the alarm details must be written to the logger.
		/// </summary>
		private static readonly string[] s_arAlarmProperties = new string[]
			{ "CableCutAlarmTrigger", "CableCutAlarmText", "DoorAlarmText", "CommisionModeAlarmText" };
		#endregion

		/// <summary>
		/// Nothing is set beyond the field initialisers, so a new instance has no channels and no
		/// recorded changes.
		/// </summary>
		public XiLogWMRLoggerConfig()
		{
		}

		#region Logger information
		public string SerialNumber
		{
			get
			{
				return(m_strSerialNumber);
			}
			set
			{
				// Comparing before assigning means a repeated value is not a change: setting
				// SerialNumber to its current text records nothing, and changing it twice records
				// "SerialNumber" once.
				if(m_strSerialNumber != value)
				{
					// Each setter passes a literal name, which must match the property's name for
					// GetModifiedProperties callers and ChangeAlarmValue to find it.
					SetModified("SerialNumber");
				}
				m_strSerialNumber = value;
			}
		}

		/// <summary>
		/// Software version as read from the logger, e.g. "2.11".
		/// </summary>
		public string SoftwareVersion
		{
			get
			{
				return(m_strSoftwareVersion);
			}
			set
			{
				if(m_strSoftwareVersion != value)
				{
					SetModified("SoftwareVersion");
				}
				m_strSoftwareVersion = value;
			}
		}

		public string HardwareVersion
		{
			get
			{
				return(m_strHardwareVersion);
			}
			set
			{
				if(m_strHardwareVersion != value)
				{
					SetModified("HardwareVersion");
				}
				m_strHardwareVersion = value;
			}
		}

		public string LoggerDescription
		{
			get
			{
				return(m_strLoggerDescription);
			}
			set
			{
				if(m_strLoggerDescription != value)
				{
					SetModified("LoggerDescription");
				}
				m_strLoggerDescription = value;
			}
		}

		public string LoggerFamily
		{
			get
			{
				return(m_strLoggerFamily);
			}
			set
			{
				if(m_strLoggerFamily != value)
				{
					SetModified("LoggerFamily");
				}
				m_strLoggerFamily = value;
			}
		}
		#endregion

		#region Basic operating parameters
		public string SiteName
		{
			get
			{
				return(m_strSiteName);
			}
			set
			{
				if(m_strSiteName != value)
				{
					// Setting "Reservoir Road" on a new configuration differs from the initial "",
					// so "SiteName" joins the modified list.
					SetModified("SiteName");
				}
				m_strSiteName = value;
			}
		}

		/// <summary>
		/// Site name of channel B, when the logger has a virtual site.
		/// </summary>
		public string VirtualSiteName
		{
			get
			{
				return(m_strVirtualSiteName);
			}
			set
			{
				if(m_strVirtualSiteName != value)
				{
					SetModified("VirtualSiteName");
				}
				m_strVirtualSiteName = value;
			}
		}

		/// <summary>
		/// True when channel B is logged as a virtual site (sensor type 12).
		/// </summary>
		public bool HasVirtualSite
		{
			get
			{
				return(m_blnHasVirtualSite);
			}
			set
			{
				if(m_blnHasVirtualSite != value)
				{
					SetModified("HasVirtualSite");
				}
				m_blnHasVirtualSite = value;
			}
		}

		public string MeterNumberA
		{
			get
			{
				return(m_strMeterNumberA);
			}
			set
			{
				if(m_strMeterNumberA != value)
				{
					SetModified("MeterNumberA");
				}
				m_strMeterNumberA = value;
			}
		}

		public string MeterNumberB
		{
			get
			{
				return(m_strMeterNumberB);
			}
			set
			{
				if(m_strMeterNumberB != value)
				{
					SetModified("MeterNumberB");
				}
				m_strMeterNumberB = value;
			}
		}

		public string HostNumber
		{
			get
			{
				return(m_strHostNumber);
			}
			set
			{
				if(m_strHostNumber != value)
				{
					SetModified("HostNumber");
				}
				m_strHostNumber = value;
			}
		}

		public string AlarmNumber
		{
			get
			{
				return(m_strAlarmNumber);
			}
			set
			{
				if(m_strAlarmNumber != value)
				{
					SetModified("AlarmNumber");
				}
				m_strAlarmNumber = value;
			}
		}

		public string PhoneNumber
		{
			get
			{
				return(m_strPhoneNumber);
			}
			set
			{
				if(m_strPhoneNumber != value)
				{
					SetModified("PhoneNumber");
				}
				m_strPhoneNumber = value;
			}
		}
		#endregion

		#region Channel configuration digital
		public int FlowTotalUnits
		{
			get
			{
				return(m_intFlowTotalUnits);
			}
			set
			{
				if(m_intFlowTotalUnits != value)
				{
					SetModified("FlowTotalUnits");
				}
				m_intFlowTotalUnits = value;
			}
		}

		public bool SMSReportFlag
		{
			get
			{
				return(m_blnSMSReportFlag);
			}
			set
			{
				if(m_blnSMSReportFlag != value)
				{
					SetModified("SMSReportFlag");
				}
				m_blnSMSReportFlag = value;
			}
		}

		/// <summary>
		/// Minimum flow rate window; only the time of day is used.
		/// </summary>
		public DateTime MinFlowRateWindow
		{
			get
			{
				return(m_dtMinFlowRateWindow);
			}
			set
			{
				if(m_dtMinFlowRateWindow != value)
				{
					SetModified("MinFlowRateWindow");
				}
				m_dtMinFlowRateWindow = value;
			}
		}

		public int ReportType
		{
			get
			{
				return(m_intReportType);
			}
			set
			{
				if(m_intReportType != value)
				{
					SetModified("ReportType");
				}
				m_intReportType = value;
			}
		}

		public int FlowRateUnits
		{
			get
			{
				return(m_intFlowRateUnits);
			}
			set
			{
				if(m_intFlowRateUnits != value)
				{
					SetModified("FlowRateUnits");
				}
				m_intFlowRateUnits = value;
			}
		}

		/// <summary>
		/// Sensor type, see WmrSensorType.SensorEnum.
		/// </summary>
		public int SensorType
		{
			get
			{
				return(m_intSensorType);
			}
			set
			{
				// Any int is accepted; only 0 and 12 have names in WmrSensorType.SensorEnum.
				if(m_intSensorType != value)
				{
					SetModified("SensorType");
				}
				m_intSensorType = value;
			}
		}
		#endregion

		#region Message transmit and receive time
		/// <summary>
		/// Message transmit time; only the hour and minute are used.
		/// </summary>
		public DateTime MessageTransmitTime
		{
			get
			{
				return(m_dtMessageTransmitTime);
			}
			set
			{
				if(m_dtMessageTransmitTime != value)
				{
					SetModified("MessageTransmitTime");
				}
				m_dtMessageTransmitTime = value;
			}
		}

		/// <summary>
		/// Transmit period, see TransmitPeriod.MessageTransmitTimePeriod.
		/// </summary>
		public int Period
		{
			get
			{
				return(m_intPeriod);
			}
			set
			{
				// Any int is stored; nothing here checks it against the three period codes.
				if(m_intPeriod != value)
				{
					SetModified("Period");
				}
				m_intPeriod = value;
			}
		}

		/// <summary>
		/// Interval of the transmit period (hours, days or months).
		/// </summary>
		public int Day
		{
			get
			{
				return(m_intDay);
			}
			set
			{
				if(m_intDay != value)
				{
					SetModified("Day");
				}
				m_intDay = value;
			}
		}

		/// <summary>
		/// Message receive time; only the hour and minute are used.
		/// </summary>
		public DateTime MessageReceiveTime
		{
			get
			{
				return(m_dtMessageReceiveTime);
			}
			set
			{
				if(m_dtMessageReceiveTime != value)
				{
					SetModified("MessageReceiveTime");
				}
				m_dtMessageReceiveTime = value;
			}
		}

		public bool EnableSMSReceipt
		{
			get
			{
				return(m_blnEnableSMSReceipt);
			}
			set
			{
				if(m_blnEnableSMSReceipt != value)
				{
					SetModified("EnableSMSReceipt");
				}
				m_blnEnableSMSReceipt = value;
			}
		}
		#endregion

		#region Digital event triggers
		public float HighAlarmA
		{
			get
			{
				return(m_fltHighAlarmA);
			}
			set
			{
				// Floats are compared exactly, so 45 and 45.0001 count as different values, while
				// setting 45 twice records HighAlarmA once.
				if(m_fltHighAlarmA != value)
				{
					SetModified("HighAlarmA");
				}
				m_fltHighAlarmA = value;
			}
		}

		public float LowAlarmA
		{
			get
			{
				return(m_fltLowAlarmA);
			}
			set
			{
				if(m_fltLowAlarmA != value)
				{
					SetModified("LowAlarmA");
				}
				m_fltLowAlarmA = value;
			}
		}

		public float HighAlarmB
		{
			get
			{
				return(m_fltHighAlarmB);
			}
			set
			{
				if(m_fltHighAlarmB != value)
				{
					SetModified("HighAlarmB");
				}
				m_fltHighAlarmB = value;
			}
		}

		public float LowAlarmB
		{
			get
			{
				return(m_fltLowAlarmB);
			}
			set
			{
				if(m_fltLowAlarmB != value)
				{
					SetModified("LowAlarmB");
				}
				m_fltLowAlarmB = value;
			}
		}

		public bool EnableHighAlarmA
		{
			get
			{
				return(m_blnEnableHighAlarmA);
			}
			set
			{
				if(m_blnEnableHighAlarmA != value)
				{
					SetModified("EnableHighAlarmA");
				}
				m_blnEnableHighAlarmA = value;
			}
		}

		public bool EnableLowAlarmA
		{
			get
			{
				return(m_blnEnableLowAlarmA);
			}
			set
			{
				if(m_blnEnableLowAlarmA != value)
				{
					SetModified("EnableLowAlarmA");
				}
				m_blnEnableLowAlarmA = value;
			}
		}

		public bool EnableHighAlarmB
		{
			get
			{
				return(m_blnEnableHighAlarmB);
			}
			set
			{
				if(m_blnEnableHighAlarmB != value)
				{
					SetModified("EnableHighAlarmB");
				}
				m_blnEnableHighAlarmB = value;
			}
		}

		public bool EnableLowAlarmB
		{
			get
			{
				return(m_blnEnableLowAlarmB);
			}
			set
			{
				if(m_blnEnableLowAlarmB != value)
				{
					SetModified("EnableLowAlarmB");
				}
				m_blnEnableLowAlarmB = value;
			}
		}
		#endregion

		#region Commissioning and time synchronisation
		public bool CommissioningModeOn
		{
			get
			{
				return(m_blnCommissioningModeOn);
			}
			set
			{
				if(m_blnCommissioningModeOn != value)
				{
					SetModified("CommissioningModeOn");
				}
				m_blnCommissioningModeOn = value;
			}
		}

		/// <summary>
		/// Synchronise the logger's clock from the GSM network.
		/// </summary>
		public bool SyncGSM
		{
			get
			{
				return(m_blnSyncGSM);
			}
			set
			{
				if(m_blnSyncGSM != value)
				{
					SetModified("SyncGSM");
				}
				m_blnSyncGSM = value;
			}
		}

		/// <summary>
		/// GMT offset in hours.
		/// </summary>
		public int GMTOffset
		{
			get
			{
				return(m_intGMTOffset);
			}
			set
			{
				if(m_intGMTOffset != value)
				{
					SetModified("GMTOffset");
				}
				m_intGMTOffset = value;
			}
		}
		#endregion

		#region Alarm details (software version 2.11 or greater)
		public byte CableCutAlarmTrigger
		{
			get
			{
				return(m_bytCableCutAlarmTrigger);
			}
			set
			{
				if(m_bytCableCutAlarmTrigger != value)
				{
					SetModified("CableCutAlarmTrigger");
				}
				m_bytCableCutAlarmTrigger = value;
			}
		}

		public string CableCutAlarmText
		{
			get
			{
				return(m_strCableCutAlarmText);
			}
			set
			{
				if(m_strCableCutAlarmText != value)
				{
					SetModified("CableCutAlarmText");
				}
				m_strCableCutAlarmText = value;
			}
		}

		public string DoorAlarmText
		{
			get
			{
				return(m_strDoorAlarmText);
			}
			set
			{
				if(m_strDoorAlarmText != value)
				{
					SetModified("DoorAlarmText");
				}
				m_strDoorAlarmText = value;
			}
		}

		public string CommisionModeAlarmText
		{
			get
			{
				return(m_strCommisionModeAlarmText);
			}
			set
			{
				if(m_strCommisionModeAlarmText != value)
				{
					SetModified("CommisionModeAlarmText");
				}
				m_strCommisionModeAlarmText = value;
			}
		}
		#endregion

		#region Channels
		/// <summary>
		/// ArrayList of XiLogWMRChannelConfig: index 0 is channel A, index 1 channel B.
		/// </summary>
		public ArrayList Channels
		{
			get
			{
				// There is only a getter, so the list object itself never changes; callers add or
				// replace channels through it, and those edits are not recorded as modifications.
				return(m_arChannels);
			}
		}
		#endregion

		#region Change tracking
		/// <summary>
		/// True when any property has been changed.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				// Only this object's list is counted; changes made to a channel are tracked by
				// that channel and do not make this true.
				return(m_arModifiedProperties.Count > 0);
			}
		}

		/// <summary>
		/// True when one of the alarm details (trigger or texts) has been changed.
		/// </summary>
		public bool ChangeAlarmValue
		{
			get
			{
				// Looks up each of the four alarm names in the modified list; for example, after
				// only DoorAlarmText changes, the loop returns true on the third name.
				foreach(string strProperty in s_arAlarmProperties)
				{
					if(m_arModifiedProperties.Contains(strProperty))
					{
						return(true);
					}
				}
				return(false);
			}
		}

		/// <summary>
		/// Names of the properties changed so far, each once.
		/// </summary>
		public string[] GetModifiedProperties()
		{
			// ToArray builds a new string array, so callers can keep or change it without
			// affecting the list; with no changes it is empty, not null.
			return((string[])m_arModifiedProperties.ToArray(typeof(string)));
		}

		private void SetModified(string a_strPropertyName)
		{
			// This linear Contains scan, comparing strings by value, is what keeps each name
			// unique.
			if(!m_arModifiedProperties.Contains(a_strPropertyName))
			{
				m_arModifiedProperties.Add(a_strPropertyName);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// True when SoftwareVersion is 2.11 or greater; false when it is not a number.
		/// </summary>
		public bool IsVersion2_11orGreater()
		{
			double dblVersion;
			// The version is formatted "F2" in the current culture, so accept a decimal comma too.
			string strVersion = (m_strSoftwareVersion == null) ? "" : m_strSoftwareVersion.Trim().Replace(',', '.');
			// After the comma swap, parsing uses the invariant culture, so "2,11" and "2.11" both
			// give 2.11; an empty or null version, or text such as "v2", fails and returns false.
			if(!double.TryParse(strVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out dblVersion))
			{
				return(false);
			}
			// Rounding to two places first makes "2.109" count as 2.11 and pass, while "2.1" gives
			// 2.10 and fails; "3" passes.
			return(Math.Round(dblVersion, 2) >= 2.11);
		}

		/// <summary>
		/// The configuration as plain XML: one element per simple property, then a Channels
		/// element holding one Channel element per channel.
		/// </summary>
		public XmlDocument CreateXmlDoc()
		{
			XmlDocument objDoc = new XmlDocument();
			XmlElement objRoot = objDoc.CreateElement("XiLogWMRLoggerConfig");
			objDoc.AppendChild(objRoot);
			// The root's children are this object's simple properties; Channels is not among them
			// because it is a read-only ArrayList, so it gets its own element below.
			AppendSimpleProperties(objRoot, this);

			XmlElement objChannels = objDoc.CreateElement("Channels");
			objRoot.AppendChild(objChannels);
			// Each channel entry, whatever its type, becomes a Channel element holding its own
			// simple properties; with no channels the Channels element is left empty.
			foreach(object objChannel in m_arChannels)
			{
				XmlElement objChannelElement = objDoc.CreateElement("Channel");
				objChannels.AppendChild(objChannelElement);
				AppendSimpleProperties(objChannelElement, objChannel);
			}
			return(objDoc);
		}

		/// <summary>
		/// Adds an element for each public read/write property of a simple type, written
		/// with the invariant culture.
		/// </summary>
		internal static void AppendSimpleProperties(XmlElement a_objParent, object a_objSource)
		{
			// Only public instance properties are examined, in the order reflection returns them,
			// which the runtime does not guarantee to be declaration order.
			foreach(PropertyInfo objProperty in a_objSource.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				Type objType = objProperty.PropertyType;
				// IsPrimitive covers bool, byte, int, long, float and double, so every tracked
				// setting here qualifies, while ArrayList and other class types except string do
				// not.
				bool blnSimple = objType.IsPrimitive || objType.IsEnum || objType == typeof(string) ||
					objType == typeof(DateTime) || objType == typeof(TimeSpan) || objType == typeof(decimal);
				// Read-only properties such as IsDirty, ChangeAlarmValue and Channels are skipped,
				// as are indexers, so only settable values are written.
				if(!blnSimple || !objProperty.CanRead || !objProperty.CanWrite ||
					objProperty.GetIndexParameters().Length > 0)
				{
					continue;
				}

				object objValue = objProperty.GetValue(a_objSource, null);
				string strValue;
				if(objValue == null)
				{
					// Only a null string reaches this branch, and it is written as an empty
					// element.
					strValue = "";
				}
				else if(objValue is DateTime)
				{
					// DateTime is tested before IFormattable, which it also implements, so it gets
					// this sortable format instead of the general one; 6:30 on 1 January 2000
					// becomes "2000-01-01T06:30:00".
					strValue = ((DateTime)objValue).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
				}
				else if(objValue is bool)
				{
					// XmlConvert writes the lowercase XML forms "true" and "false".
					strValue = XmlConvert.ToString((bool)objValue);
				}
				else if(objValue is IFormattable)
				{
					// Numbers, enums, TimeSpan and decimal are formatted with the invariant
					// culture, so 0.25 is written "0.25" on any machine, and an enum gives its
					// name, such as "PhysicalFunction".
					strValue = ((IFormattable)objValue).ToString(null, CultureInfo.InvariantCulture);
				}
				else
				{
					// Strings reach this branch and are written unchanged.
					strValue = objValue.ToString();
				}

				// The element is named after the property, for example SiteName.
				XmlElement objElement = a_objParent.OwnerDocument.CreateElement(objProperty.Name);
				// Setting InnerText escapes characters such as < and &, so values containing them
				// still give well-formed XML.
				objElement.InnerText = strValue;
				a_objParent.AppendChild(objElement);
			}
		}
		#endregion
	}
}
