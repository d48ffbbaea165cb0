/*
 * Streams Computer records out of a report file. Each enumeration opens the file and moves an
 * XmlTextReader to the NetworkInfo element. Each MoveNext then hands that reader to
 * Computer.FromXml for one record. The version attribute of NetworkInfo sets the format flag
 * passed on every call, and the optional Hashtable is shared by all records of one enumeration.
 */
using System;
using System.Collections;
using System.Xml;
using Caltavex.Utils.Xml;
using System.IO;

namespace Caltavex.Common.Device
{
	public class Reader : IEnumerable {
		private class ComputerEnumerator : IEnumerator, IDisposable {
			private IDictionary _uniqueInstances = null;
			private XmlTextReader _xr = null;
			private FileStream _fs = null;
			private Computer _current = null;
			private bool _oldFormat = false;
			
			/// <summary>
			/// Reads node by node until the reader sits on NetworkInfo, and throws if the end of
			/// the file comes first. Any failure closes the reader and stream before rethrowing, so
			/// a half-built enumerator keeps no file open.
			/// </summary>
			public ComputerEnumerator(string fileName, bool unique) {
				try {
					_fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
					_xr = new XmlTextReader(_fs);

					_xr.WhitespaceHandling = WhitespaceHandling.Significant;

					while ("NetworkInfo" != _xr.Name) {
						if (_xr.EOF) {
							throw new ArgumentException("File does not cotain a valid report", "fileName");
						}

						_xr.Read();
					}
					
					// Any version other than "2", including a missing attribute, selects the old
					// format.
					_oldFormat = ("2" != _xr.GetAttribute("version"));
					
					// NetworkInfo
					_xr.Read();

					if (unique) {
						_uniqueInstances = new Hashtable();
					}
				}
				catch {
					Close();
					throw;
				}
			}

			public void Reset() {
				_VerifyNotDisposed();

				_fs.Seek(0, SeekOrigin.Begin);

				_xr.ResetState();
			}

			public object Current {
				get {
					_VerifyNotDisposed();

					if (null == _current) {
						throw new InvalidOperationException("MoveNext() must be called at least once");
					}

					return _current;
				}
			}

			public bool MoveNext() {
				_VerifyNotDisposed();
				
				if (!Computer.IsComputerNode(_xr, _oldFormat)) {
					return false;
				}

				// The Bytes value stored on the record is the change in stream position across the
				// FromXml call.
				long posBefore = _fs.Position;

				_current = Computer.FromXml(_xr, _uniqueInstances, _oldFormat);

				_current.Bytes = (_fs.Position - posBefore);

				return true;
			}
			
			public void Dispose() {
				Close();
			}

			public void Close() {
				if (null != _xr) {
					_xr.Close();
				}

				if (null != _fs) {
					_fs.Close();
				}

				// Nulling the fields makes Close safe to repeat and lets _VerifyNotDisposed detect
				// use after Close or Dispose.
				_xr = null;
				_fs = null;
			}

			private void _VerifyNotDisposed() {
				if (null == _xr) {
					throw new ObjectDisposedException(this.GetType().Name);
				}
			}
		}
		#region Fields
		private string _fileName;
		private bool _unique;
		#endregion Fields
		#region Constructor
		//
		// Constructor
		//
		public Reader(string fileName, bool unique) {
			_fileName = fileName;
			_unique = unique;
		}
		#endregion

		#region Properties
		//
		// Properties
		//
		public System.Collections.IEnumerator Computers {
			get {
				// Each access opens the file again, so separate foreach loops read independently
				// of each other.
				return new ComputerEnumerator(_fileName, _unique);
			}
		}
		#endregion
		
		#region Public
		//
		// Public
		//
		public IEnumerator GetEnumerator() {
			return Computers;
		}
		#endregion
	}
}
