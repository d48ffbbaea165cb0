using System;
using System.Globalization;

using ICSharpCode.SharpZipLib.Zip;

using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Trace;


namespace Caltavex.Common.Policy.Inspector
{
	/// <summary>
	/// Contains all file properties, relevant for the Policy decisions.
	/// </summary>
	/// 

	public class ApplicationProperties
	{
		/// <summary>
		/// Format string Description only.
		/// </summary>
		public const string EXECUTABLE_CERT_FORMAT = "FileDesc {0} IssuedBy {1} IssuedTo {2}";
		
		private string fullName_;		//File Name
		private bool isFirstTime_;		//For performance optimization. First time passing through the file.
		private DateTime resolveTimeStamp_;
	
		private ExeProperties exeProp_;
		private	System.Collections.ArrayList installerPropArray_;
		private CertificateProperties certificProp_;

		private  Caltavex.Utils.Trace.Tracer tracer_;
	


		/// <summary>
		/// Represents a application properties.
		/// </summary>
		/// <param name="fullName">The application full name.</param>
		/// <param name="tracerIn">The tracer in.</param>
		public ApplicationProperties(string fullName, Caltavex.Utils.Trace.Tracer tracerIn)
		{
			// The name is lowercased before the helper objects are built, so they receive the
			// lowercased path, and FullName returns lowercased text unless the setter later
			// replaces it.
			this.fullName_ = fullName.ToLower();
			this.isFirstTime_ = true;

			this.tracer_ = tracerIn;

			// Both helpers get the lowercased FullName, not the original argument, so they must be
			// built after the line above.
			this.exeProp_ = new ExeProperties(this.FullName);
			this.installerPropArray_ = new System.Collections.ArrayList();
			this.certificProp_ = new CertificateProperties(this.FullName) ;

		}//ApplicationProperties

		/// <summary>
		/// Converts the hex string to byte array.
		/// </summary>
		/// <param name="str">The hex string.</param>
		/// <returns>A byte array.</returns>
		public byte[] ConvertHexStringToByteArr(string str)
		{
			// Dashes are stripped first, so "0A-1B" becomes "0A1B" and yields the two bytes 0x0A
			// and 0x1B.
			string newStr = str.Replace("-",string.Empty);

			// An odd-length string drops its last digit: "ABC" gives one byte, 0xAB. Any non-hex
			// pair makes byte.Parse throw.
			byte[] byteArr = new byte[newStr.Length/2];
			for(int i=0; i<=byteArr.GetUpperBound(0); i++)
			{
				byteArr[i] = byte.Parse(newStr.Substring(i*2,2), NumberStyles.HexNumber);	
			}//for

			return byteArr;
		}//ConvertHexStringToByteArr


		/// <summary>
		/// Checks whether cache validation passed the setted interval;
		/// </summary>
		/// <param name="Interval">The interval.</param>
		/// <returns><c>true</c> if [has cache validation interval elapsed] [the specified interval]; otherwise, <c>false</c>.</returns>
		public bool HasCacheValidationIntervalElapsed(int Interval)
		{
			DateTime now = DateTime.Now;
			// The cast truncates toward zero, so 59.9 seconds counts as 59. A ResolveTimeStamp
			// that was never set is DateTime.MinValue, which gives a very large elapsed value and
			// reports the interval as elapsed.
			long elapsedSeconds = (long)(now - this.ResolveTimeStamp).TotalSeconds;

			tracer_.Debug("\n\nCache validation interval: {0:D}. ResolveTimeStamp is {1}, Now is {2}", 
				Interval,
                this.ResolveTimeStamp.ToString(CultureInfo.InvariantCulture),
				now.ToString(CultureInfo.InvariantCulture));

			tracer_.Debug("\n\n{0:D} seconds passed from last update of cache", elapsedSeconds);

			// The boundary counts as elapsed: with Interval 60, exactly 60 seconds returns true. A
			// zero or negative interval is always elapsed unless the time stamp lies in the
			// future.
			if(elapsedSeconds >= Interval)
			{
				return true;
			}
			else
			{
				return false;
			}

		}//HasCacheValidationIntervalElapsed

		/// <summary>
		/// Traces this instance.
		/// </summary>
		public void TraceApp()
		{
			tracer_.Info("\n\nFileName is {0} \nIsFirstTime is {1} \nSignatureStat is {2}", 
				fullName_, isFirstTime_, certificProp_.SignatureStatus);

			if( installerPropArray_.Count == 0 )
			{
				tracer_.Info("\n_InstallerPropArray is empty");
			}

			else
			{
				// Only the first entry is traced, and the cast throws if the list holds anything
				// other than InstallerProperties.
				InstallerProperties instProp = (InstallerProperties)installerPropArray_[0];

				tracer_.Info("\nInstallerType is {0}, count is {1:D}", instProp.InstType, installerPropArray_.Count);
			}

		}//TraceApp
		#region Fields

		/// <summary>
		/// Gets or sets full name.
		/// </summary>
		/// <value>Full name.</value>
		public string FullName
		{
			get{	return this.fullName_;	}
			set{	this.fullName_ = value;	}
		}//FullName

		/// <summary>
		/// Gets or sets a value indicating whether this app is called for the first time.
		/// </summary>
		/// <value><c>true</c> if this app is called for the first time; otherwise, <c>false</c>.</value>
		public bool IsFirstTime
		{
			get{	return this.isFirstTime_;	}
			set{	this.isFirstTime_ = value;	}
		}//IsFirstTime

		/// <summary>
		/// Gets or sets the pe propertied.
		/// </summary>
		/// <value>The pe propertied.</value>
		public ExeProperties ExeProp
		{
			get{	return this.exeProp_;	}
			set{	this.exeProp_ = value;	}
		}//ExeProp

	
		/// <summary>
		/// Gets or sets the installer propertied.
		/// </summary>
		/// <value>The installer propertied.</value>
		public System.Collections.ArrayList InstallerPropArray
		{
			get{	return this.installerPropArray_;	}
			set{	this.installerPropArray_ = value;	}
		}//InstallerPropArray

		/// <summary>
		/// Gets or sets the certificate propertied.
		/// </summary>
		/// <value>The certificate propertied.</value>
		public CertificateProperties CertificProp
		{
			get{	return this.certificProp_;	}
			set{	this.certificProp_ = value;	}
		}//CertificProp

		/// <summary>
		/// Gets or sets the resolve time stamp.
		/// </summary>
		/// <value>The resolve time stamp.</value>
		public DateTime ResolveTimeStamp
		{
			get{ return this.resolveTimeStamp_; }
			set{ this.resolveTimeStamp_ = value; }
		}//ResolveTimeStamp

		#endregion



	}//class ApplicationProperties
}//ns PolicyInspector
