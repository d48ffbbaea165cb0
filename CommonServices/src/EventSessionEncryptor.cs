using static ClientConstants;
using Caltavex.Utils.Trace;

namespace Caltavex
{
    /// <summary>
    /// Wraps one lazily created temporary symmetric key, wrapped by a public key, plus its IV. The
    /// key, wrapped key and IV are made together on first use of Encrypt, GetEncryptedSymethricKey
    /// or IV, so all three always describe the same key.
    /// </summary>
    public class EventSessionEncryptor
    {
        const int IV_SIZE = 16;
        ISecurityLayer _securedStorage;
        int _publicKeyHandle;
        int _tempKeyHandle;
        byte[] _encryptedTempKey;
        byte[] _IV;
        bool _ownsPublicKey = true;
        Caltavex.Utils.Trace.Tracer _tracer;

        public EventSessionEncryptor(int publicKeyHandle, Caltavex.Utils.Trace.Tracer tracer)
        {
            _tracer = tracer;
            _publicKeyHandle = publicKeyHandle;
            _securedStorage = SecurityLayerFactory.GetInstance();
            // -1 marks "no temporary key yet"; every lazy accessor tests for it before calling
            // _GenerateTempKey.
            _tempKeyHandle = -1;
        }

        /// <summary>
        /// Shares only the public key handle, which stays the source's to close; the copy creates
        /// its own temporary key and IV on first use.
        /// </summary>
        public EventSessionEncryptor(EventSessionEncryptor encryptor, Caltavex.Utils.Trace.Tracer tracer)
            : this(encryptor._publicKeyHandle, tracer)
        {
            _ownsPublicKey = false;
        }
        
        /// <summary>
        /// Finalizer releases only the temporary key handle, never the public key handle, and
        /// swallows every failure so nothing is thrown on the finalizer thread.
        /// </summary>
        ~EventSessionEncryptor()
        {
            if (_tempKeyHandle != -1)
            {
                try
                {
                    _tracer.Debug("~EventSessionEncryptor Calling CloseKeyHandle in Secure Storage for _tempKeyHandle");
                    _securedStorage.CloseKeyHandle(_tempKeyHandle);
                    _tracer.Debug("~EventSessionEncryptor Called CloseKeyHandle in Secure Storage successfully");
                }
                catch
                {
                    //In case of any problem with secured storage do not throw any exceptions from the destructor
                }
            }
        }

        public byte[] Encrypt(byte[] data)
        {
            if (_tempKeyHandle == -1)
            {
                _GenerateTempKey();
            }

            _tracer.Debug("EventSessionEncryptor Calling Encrypt in Secure Storage");
            byte[] encryptedData = _securedStorage.Encrypt(_tempKeyHandle, data);
            _tracer.Debug("EventSessionEncryptor Called Encrypt in Secure Storage successfully");
            return encryptedData;
        }

        public byte[] GetEncryptedSymethricKey()
        {
            if (_tempKeyHandle == -1)
            {
                _GenerateTempKey();
            }
            return _encryptedTempKey;
        }

        /// <summary>
        /// Closes the public key handle as well, unless this is a copy made by the second
        /// constructor. _tempKeyHandle is reset here, so the finalizer does not close the same
        /// temporary handle again.
        /// </summary>
        public void Close()
        {
            if (_tempKeyHandle != -1)
            {
                _tracer.Debug("EventSessionEncryptor - Calling CloseKeyHandle in Secure Storage for temp key handle");
                _securedStorage.CloseKeyHandle(_tempKeyHandle);
                _tempKeyHandle = -1;
                _tracer.Debug("EventSessionEncryptor - Called CloseKeyHandle in Secure Storage successfully");
            }
            if (_ownsPublicKey)
            {
                _tracer.Debug("EventSessionEncryptor - Calling CloseKeyHandle in Secure Storage for public key handle");
                _securedStorage.CloseKeyHandle(_publicKeyHandle);
                _tracer.Debug("EventSessionEncryptor - Called CloseKeyHandle in Secure Storage successfully");
            }
        }

        public byte[] IV
        {
            get
            {
                if (_tempKeyHandle == -1)
                {
                    _GenerateTempKey();
                }
                return _IV;
            }
        }

        /// <summary>
        /// Order matters: the IV can only be generated and read once GenerateTempKey has filled
        /// _tempKeyHandle through the ref argument.
        /// </summary>
        void _GenerateTempKey()
        {
            _tracer.Debug("EventSessionEncryptor - Calling GenerateTempKey in Secure Storage");
            // Returns the temporary key wrapped by the public key; the caller stores it with the
            // encrypted data so it can be unwrapped later.
            _encryptedTempKey = _securedStorage.GenerateTempKey(SSLEncryptionAlgorithms.AES_256_CBC, _publicKeyHandle, ref _tempKeyHandle);
            _tracer.Debug("EventSessionEncryptor - CallCalled GenerateTempKey in Secure Storage successfully");

            //Generate init vector
            _tracer.Debug("EventSessionEncryptor - Calling GenerateIV in Secure Storage");
            _securedStorage.GenerateIV(_tempKeyHandle);
            _tracer.Debug("EventSessionEncryptor - Called GenerateIV in Secure Storage successfully");

            _tracer.Debug("EventSessionEncryptor - Calling GetIV in Secure Storage");
            // Asks for IV_SIZE (16) bytes of the IV held by the temporary key.
            _IV = _securedStorage.GetIV(_tempKeyHandle, EventSessionEncryptor.IV_SIZE);
            _tracer.Debug("EventSessionEncryptor - Called GetIV in Secure Storage successfully");
        }
    }
}
