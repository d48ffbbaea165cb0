using System;
using System.Globalization;

namespace Lorrono.API.Filter
{
	/// <summary>
	/// <para>Static Utility class which provides methods to convert a Filter char set number to its locale string value and vice versa.</para>
	/// </summary>
	public class FilterUtil
	{
		#region Public Methods
		/// <param name="locale">The locale string for the given charset value</param>
		/// <returns>A valid Filter charset integer</returns>
		public static int GetCharset ( string locale ) 
		{
			// ISO names that have no matching culture map to fixed IDs; GetCharset(int) reverses
			// this.
			if ( locale == "iso_8859_3" ) 
			{
				return 5003;
			}
			if ( locale == "iso_8859_6" ) 
			{
				return 5006;
			}
			if ( locale == "iso_8859_8" )  
			{
				return 5008;
			}
			if ( locale == "iso_8859_15" ) 
			{
				return 5015;
			}
			CultureInfo culture = new CultureInfo ( locale );
			
			// Any Thai culture maps to charset 874 rather than its LCID.
			if ( culture.EnglishName.Contains ( "Thailand" ) ) 
			{
				return 874;
			}
			// Every other culture name maps to its LCID; names that CultureInfo does not know
			// throw.
			return culture.CompareInfo.LCID;
		}
		
		/// <param name="charset">A int representing the valid .NET CultureInfo id defined.</param>
		/// <returns>A valid CultureInfo locale string</returns>
		public static string GetCharset ( int charset )
		{
			switch ( charset ) 
			{
				case 5003: 
					return "iso_8859_3";
					
				case 5006:
					return "iso_8859_6";
					
				case 5008:
					return "iso_8859_8";
					
				case 5015:
					return "iso_8859_15";
					
				// Maps 34 to ms_thai; GetCharset(string) produces 874 for Thai, so a Thai name
				// does not round-trip through this mapping.
				case 34:
					return "ms_thai";
			}
			
			// IDs that are not valid culture IDs throw from GetCultureInfo.
			return CultureInfo.GetCultureInfo ( charset ).Name;
		}
		
		/// <returns>The meta data type.</returns>
		/// <param name="metaValue">Meta value.</param>
		public static FilterMetaDataType GetMetaDataType ( int metaValue )
		{
			// Plain cast: values outside the enum pass through unchecked.
			return ( FilterMetaDataType )metaValue;
		}
		#endregion
	}
}
