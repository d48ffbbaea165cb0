using System;
using System.Security.Principal;
using System.Security.Cryptography;

namespace Caltavex.Common.Login
{
	/// <summary>
	/// This class represents identity the server is expecting from the client.
	/// An extended IIdentity is needed to generate a random request id.
	/// </summary>
	[Serializable]
	public class RandomIdentity : IIdentity
	{
		/// <summary>
		/// The id comes from eight cryptographically random bytes, so the idGenerator argument has
		/// no effect on it.
		/// </summary>
		public RandomIdentity(string name, bool isAuthenticated, string authType, Random idGenerator)
		{
			_name = name;
            _isAuthenticated = isAuthenticated;
			_authType = authType;
			byte[] rndData = new byte[8]; 
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(rndData);
			}
			// The byte order follows the machine's endianness, which is harmless because all eight
			// bytes are random.
			_id = BitConverter.ToUInt64(rndData, 0);
		}
		#region Properties
		public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string AuthenticationType
        {
            get { return _authType; }
        }
		public ulong Id
		{
			get { return _id; }
		}

		#endregion Properties

		#region Data Members
		private string _name;
        private bool _isAuthenticated;
		private string _authType;
		private ulong _id;
		#endregion Data Members
	}
}
