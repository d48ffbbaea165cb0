namespace Lorrono.API.Filter
{
	/*
	 * Contains information used to configure the filter
	 */
	public class ConfigOption
	{

		/*
		 * Constructs a ConfigOption given a CofigOption structure.
		 *
		 * @param sConfigOption - a Config Option structure from which to construct
		 * a new ConfigOption.
		 */
		internal ConfigOption(ConfigOptionStruct sConfigOption)
		{
			// Copies the native fields as they are; the data field is whatever the structure
			// holds, with no conversion.
			m_configOptionType = sConfigOption.ConfigOptionType;
			m_configOptionValue = sConfigOption.ConfigOptionValue;
			m_configOptionData = sConfigOption.pConfigOptionData;
		}
		/*
		 * Constructs a ConfigOption with default initial fields.
		 */
		public ConfigOption()
		{
			// Zero type and value with no data is the default; no check stops a caller from
			// passing this as a real option.
			m_configOptionType = 0;
			m_configOptionValue = 0;
			m_configOptionData = null;
	  	}
		/*
		 * Constructs a ConfigOption.
		 *
		 * @param tempType the ConfigOptionType for this object.
		 * @param tempValue the ConfigOptionValue for this object.
		 * @param tempData storage for any other data this object may need to hold.
		 */
		public ConfigOption(int tempType, int tempValue, object tempData)
		{
			// No validation of type, value or data; any combination is accepted and kept as given.
			m_configOptionType = tempType;
			m_configOptionValue = tempValue;
			m_configOptionData = tempData;
		}

		/*
		 * Returns the type of the config option.
		 * @return int - The type of this config option.
		 */
		public int ConfigOptionType
		{
			get
			{
				return m_configOptionType;
			}
			set
			{
				m_configOptionType = value;
			}
		}
		/*
		 * Returns the config option's value.
		 * @return int - The value of this config option.
		 */
		public int ConfigOptionValue
		{
			get
			{
				return m_configOptionValue;
			}
			set
			{
				m_configOptionValue = value;
			}
		}

		/*
		 * This method returns some data stored within the config object.
		 * If a ConfigOption has been passed to a ExtractOpenDoc method and that
		 * option is the SubFileMetaConfig option then this method will return the
		 * ExtractSubFileMetaConfig object.
		 */
		public object ConfigOptionData
		{
			// Typed as object, so callers must cast to the expected type, such as
			// ExtractSubFileMetaConfig, and check for null.
			get
			{
				return m_configOptionData;
			}
			set
			{
				m_configOptionData = value;
			}
		}

		/*
		 * The type or name of the config option.  Ex. the text stored in the
		 * compile level config options.
		 */
		private int m_configOptionType; // type of config option
		/*
		 * The value of the config option.  Ex. the value of the filter level
		 * config option, which is an int.
		 */
		private int m_configOptionValue; // value of config option
		/*
		 * Holds any other data required for this config option. Ex. takes an
		 * ExtractSubFileMetaconfig object if this is a document level config option.
		 */
		private object m_configOptionData;
	}

}
