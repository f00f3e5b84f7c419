/*
 * A subclass of eDeliveryInfo whose void methods each overwrite one protected field. This lets a
 * converter fill values the base constructors do not take, such as the app type that eClient's
 * AsDeliveryInfo sets after construction.
 */
namespace xClientAPI {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  internal class eDeliveryInfoWithSetters : eDeliveryInfo {
    public eDeliveryInfoWithSetters(eDeliveryInfo deliveryInfo) : 
            base(deliveryInfo) {
    }

    public eDeliveryInfoWithSetters(string addressee, string deviceInfo, string location, ulong dateTime, eResourceDeliveryStatus status) : 
            base(addressee, deviceInfo, location, dateTime, status) {
    }

    public eDeliveryInfoWithSetters() {
    }
    
    public void Addressee(string _addressee) {
      this.addressee = _addressee;
    }
    
    public void DeviceInfo(string _deviceInfo) {
      this.deviceInfo = _deviceInfo;
    }
    
    public void Location(string _location) {
      this.location = _location;
    }
    
    public void DateTime(ulong _dateTime) {
      this.dateTime = _dateTime;
    }
    
    public void Status(eResourceDeliveryStatus _status) {
      this.status = _status;
    }
    
    public void AppType(eAppType _appType) {
      this.appType = _appType;
    }
    
    /// <summary>
    /// The try block is empty and the base Dispose sits in finally, so there is nothing of its own
    /// to release; both paths pass the disposing flag straight to the base.
    /// </summary>
    [HandleProcessCorruptedStateExceptions()]
    protected override void Dispose(bool disposing) {
      if (disposing) {
        try {
        }
        finally {
          base.Dispose(true);
        }
      }
      else {
        base.Dispose(false);
      }
    }
  }
}
