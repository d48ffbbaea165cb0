/*
 * Serializable record of a secure device: vendor, serial, owner and whether one exists, version,
 * update flag, last-use time, status and a status revision number. Each DefaultValue attribute
 * equals its field's initial value (the first enum member, false or 0), which lets XmlSerializer
 * omit members that still hold it.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Caltavex.Common.Device
{
  [Serializable]
  public class SecureDevice
  {
    public enum DeviceVendor
    {
       None,
       SafeStick,
    }

    private DeviceVendor vendor;

    [DefaultValue(DeviceVendor.None)]
    public DeviceVendor Vendor
    {
      get { return vendor; }
      set { vendor = value; }
    }

    private string serial;

    public string Serial
    {
      get { return serial; }
      set { serial = value; }
    }

    private string owner;

    public string Owner
    {
      get { return owner; }
      set { owner = value; }
    }

    private System.Boolean _ownerExists = false;

    [DefaultValue(false)]
    public System.Boolean IsOwnerExists
    {
        get
        {
            return _ownerExists;
        }
        set
        {
            _ownerExists = value;
        }
    }    

    private Version version;

    public Version Version
    {
      get { return version; }
      set { version = value; }
    }

    private bool isUpdated;

    [DefaultValue(false)]
    public bool IsUpdated
    {
      get { return isUpdated; }
      set { isUpdated = value; }
    }

    /// <summary>
    /// Null until a last-use time is assigned.
    /// </summary>
    private Nullable<DateTime> lastUsed;

    public Nullable<DateTime> LastUsed
    {
      get { return lastUsed; }
      set { lastUsed = value; }
    }

    public enum DeviceStatus
    {
      UnknwonStatus,
      Void,
      InUse,
      Lost,
      ResetPending,
      Reset,
      DisablePending,
      Disabled
    }

    private DeviceStatus status;

    [DefaultValue(DeviceStatus.UnknwonStatus)]
    public DeviceStatus Status
    {
        get { return status; }
        set { status = value; }
    }
    
    /// <summary>
    /// Nothing in this class changes the number; it holds only what callers assign.
    /// </summary>
    private int statusRevisionNumber;

    [DefaultValue(0)]
    public int StatusRevisionNumber
    {
      get { return statusRevisionNumber; }
      set { statusRevisionNumber = value; }
    }
  
  }
}
