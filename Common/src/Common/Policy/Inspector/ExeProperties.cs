using System;
using System.IO;
using System.Security.Cryptography;
using Caltavex.Utils.Exceptions;
namespace Caltavex.Common.Policy.Inspector
{
	/// <summary>
	/// holds executable properties
	/// </summary>
	public class ExeProperties
	{
		string fullName_;
		long size_;
		string companyName_;
		string productVersion_;
		string fileDescription_;
		string internalFileName_;
		string originalFileName_;
		string executableHash_;

		/// <summary>
		/// The path is lower-cased once here so later comparisons of FullName are case-insensitive;
		/// the setter does not lower-case. A null path throws here.
		/// </summary>
		public ExeProperties(string fullName)
		{
			fullName_ = fullName.ToLower();
			executableHash_= companyName_ = productVersion_ =
				fileDescription_ = internalFileName_ =
				originalFileName_ = string.Empty;
		}

		/// <summary>
		/// Every failure leaves as SOperationAbortedException: missing file gives FILE_NOT_FOUND, a
		/// non-program header gives FILE_NOT_EXECUTABLE, and any other exception is wrapped as
		/// FILE_NOT_EXECUTABLE.
		/// </summary>
		public void VerifyExe()
		{
			try
			{
				if (!File.Exists(fullName_))
				{
					throw new SOperationAbortedException(Errors.FILE_NOT_FOUND, "File doesn't exist");
				}
				if (!IsExecutableAndNotDLL(fullName_))
				{
					throw new SOperationAbortedException(Errors.FILE_NOT_EXECUTABLE, "The file is not an executable according to its header");
				}
			}
			catch(SOperationAbortedException e)
			{
				// Rethrown as is so the specific error code is not replaced by the generic wrapper
				// below.
				throw e;
			}
			catch(Exception e)
			{
				throw new SOperationAbortedException(Errors.FILE_NOT_EXECUTABLE, e.ToString());
			}
		}

		/// <summary>
		/// Checks if an executable and not a DLL,
		/// throws when the file can't be read.
		/// </summary>
		private static bool IsExecutableAndNotDLL(string fileName)
		{

			ushort magicMzHeader=0; //First 2 bytes
			ushort magicPeSignature=0; //Another 2 bytes
			ushort coffImageCharateristics=0; //COFF header characteristics field

			try
			{
				byte[] buffer= new byte[64];

				using (Stream fileStream=new FileStream(fileName,FileMode.Open,FileAccess.Read, FileShare.ReadWrite))
				{
					// Read may return fewer than 64 bytes; the rest of the buffer stays zero, so a
					// short file fails the MZ test instead of throwing.
					fileStream.Read(buffer, 0, 64);
					fileStream.Close();
				}

				// Both sides are read with the same byte order, so the comparison matches the
				// bytes 0x4D 0x5A regardless of platform endianness.
				magicMzHeader=BitConverter.ToUInt16(buffer, 0);
				// check magic number MZ signature for *.exe
				if (magicMzHeader!=BitConverter.ToUInt16(new byte[] {0x4D, 0x5A}, 0))
				{
					return false;
				}

				//Now check the PE file header type
				//The e_lfanew field at offset 60 of the DOS header holds the offset of the PE signature (offsetPE)

				//Get value of e_lfanew member 
				Int32 offsetPE = BitConverter.ToInt32(buffer, 60);

				//Create another buffer of size [offsetPE + size-of-PE-signature(4 bytes) +  size-of-COFF_IMAGE_FILE_HEADER(20 bytes)]

				buffer = new Byte[offsetPE + 22 + 2];

				//Reload buffer
				//Clean up
				using (Stream fileStream=new FileStream(fileName,FileMode.Open,FileAccess.Read, FileShare.ReadWrite))
				{
					// The buffer ends exactly after the two characteristics bytes at offsetPE +
					// 22. Example: offsetPE 128 gives a 152-byte buffer read from the file start.
					// A negative or huge offsetPE throws and is reported as FILE_NOT_EXECUTABLE.
					fileStream.Read(buffer, 0,(offsetPE + 22 + 2));
					fileStream.Close();
				}

				//Find out PE signature
				// + Read UInt16 from buffer at offsetPE
				magicPeSignature = BitConverter.ToUInt16(buffer, offsetPE);
				//find out PE header characteristics
				// + Read UInt16 at offsetPE+22

				coffImageCharateristics=BitConverter.ToUInt16(buffer, (offsetPE + 22));

			}
			catch (IOException e)
			{
				throw new SOperationAbortedException(Errors.IO_ERROR , "IOException in IsExecutableAndNotDLL. The file may be not an executable.\n" + e);
			}
			catch (Exception e)
			{
				throw new SOperationAbortedException(Errors.FILE_NOT_EXECUTABLE , "Exception in IsExecutableAndNotDLL. \n" + e);
			}
			//Now verify the values read from buffer 

			// PE signature starts with the bytes 'P', 'E'
			bool IsPE_HeaderType = (magicPeSignature == 0x4550);
			if(!IsPE_HeaderType)
				return false;

			//Test this only if the file is a valid executable 
			if(IsPE_HeaderType)
			{
				/* Verify characteristics: IMAGE_FILE_EXECUTABLE_IMAGE is set
				 * and IMAGE_FILE_DLL is not set
				 */
				bool IsExecutable = ((coffImageCharateristics & 2) == 2);
				// Bit 0x0002 marks an executable image and bit 0x2000 (8192) marks a DLL; only
				// files with the first and without the second pass.
				bool IsDll = ((coffImageCharateristics & 8192) == 8192);

				if (IsExecutable && !IsDll)
				{
					return true;
				}
			}

			return false;
		}


		public string FullName
		{
			get{return fullName_;}
			set{fullName_ = value;}
		}

		public long Size
		{
			get{return size_;}
			set{size_ = value;}
		}

		public string CompanyName
		{
			get{return companyName_;}
			set{companyName_ = value;}
		}

		public string ProductVersion
		{
			get{return productVersion_;}
			set{productVersion_ = value;}
		}

		public string FileDescription
		{
			get{return fileDescription_;}
			set{fileDescription_ = value;}
		}

		public string InternalFileName
		{
			get{return internalFileName_;}
			set{internalFileName_ = value;}
		}

		public string OriginalFileName
		{
			get{return originalFileName_;}
			set{originalFileName_ = value;}
		}

		public string ExecutableHash
		{
			get { return executableHash_; }
			set { executableHash_ = value; }
		}

	}
}
