using System;
using System.Collections;
using PrimeWorks.CommonData;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// Configuration of one WMR channel (A or B). Changed properties are recorded like those of
	/// XiLogWMRLoggerConfig.
	/// </summary>
	public class XiLogWMRChannelConfig
	{
		#region Class variables
		private string					m_strID						= "";
		private string					m_strDescription			= "";
		private LoggingFunctionEnum		m_enLoggingFunction			= LoggingFunctionEnum.PhysicalFunction;
		private double					m_dblPIR					= 0;
		private int						m_intFlashFire				= 0;
		private int						m_intFRM					= 0;
		private long					m_lngMeterFlowIndex			= 0;
		private ArrayList				m_arLoggingFunctions		= new ArrayList();
		private ArrayList				m_arModifiedProperties		= new ArrayList();
		#endregion

		public XiLogWMRChannelConfig(XiLogWMRLoggerConfig a_objParent)
		{
		}

		#region Channel identity
		/// <summary>
		/// Channel ID, from ChannelConfig.IndexToID.
		/// </summary>
		public string ID
		{
			get
			{
				return(m_strID);
			}
			set
			{
				if(m_strID != value)
				{
					SetModified("ID");
				}
				m_strID = value;
			}
		}

		public string Description
		{
			get
			{
				return(m_strDescription);
			}
			set
			{
				if(m_strDescription != value)
				{
					SetModified("Description");
				}
				m_strDescription = value;
			}
		}

		public LoggingFunctionEnum LoggingFunction
		{
			get
			{
				return(m_enLoggingFunction);
			}
			set
			{
				if(m_enLoggingFunction != value)
				{
					SetModified("LoggingFunction");
				}
				m_enLoggingFunction = value;
			}
		}
		#endregion

		#region Channel configuration digital
		/// <summary>
		/// Pulse input ratio (volume per pulse).
		/// </summary>
		public double PIR
		{
			get
			{
				return(m_dblPIR);
			}
			set
			{
				if(m_dblPIR != value)
				{
					SetModified("PIR");
				}
				m_dblPIR = value;
			}
		}

		public int FlashFire
		{
			get
			{
				return(m_intFlashFire);
			}
			set
			{
				if(m_intFlashFire != value)
				{
					SetModified("FlashFire");
				}
				m_intFlashFire = value;
			}
		}

		public int FRM
		{
			get
			{
				return(m_intFRM);
			}
			set
			{
				if(m_intFRM != value)
				{
					SetModified("FRM");
				}
				m_intFRM = value;
			}
		}
		#endregion

		#region Flow index
		/// <summary>
		/// Meter flow index (total volume) of the channel.
		/// </summary>
		public long MeterFlowIndex
		{
			get
			{
				return(m_lngMeterFlowIndex);
			}
			set
			{
				if(m_lngMeterFlowIndex != value)
				{
					SetModified("MeterFlowIndex");
				}
				m_lngMeterFlowIndex = value;
			}
		}
		#endregion

		#region Logging functions
		/// <summary>
		/// ArrayList of XiLogWMRLoggingFunctionConfig.
		/// </summary>
		public ArrayList LoggingFunctions
		{
			get
			{
				return(m_arLoggingFunctions);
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
				return(m_arModifiedProperties.Count > 0);
			}
		}

		/// <summary>
		/// Names of the properties changed so far, each once.
		/// </summary>
		public string[] GetModifiedProperties()
		{
			return((string[])m_arModifiedProperties.ToArray(typeof(string)));
		}

		private void SetModified(string a_strPropertyName)
		{
			if(!m_arModifiedProperties.Contains(a_strPropertyName))
			{
				m_arModifiedProperties.Add(a_strPropertyName);
			}
		}
		#endregion
	}
}
