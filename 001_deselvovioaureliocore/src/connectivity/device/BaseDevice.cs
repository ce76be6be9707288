/*
 * Base for byte-level devices. Sending is reduced to the single-byte sendData that each subclass
 * implements. Incoming bytes and connect, disconnect and end-of-buffer events are forwarded to one
 * DeviceHandler. The device also carries a script scope and one encoding used for both reading and
 * writing, unless a subclass overrides the getters. The handler must be set before any event is
 * raised, because the callListeners methods call it without a null check.
 */
using System;
using System.Text;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.device
{
    public abstract class BaseDevice : Device
    {
        private DeviceHandler deviceHandler;
        private Scope scope;
        protected Encoding charset = Encoding.Default;

        public abstract void sendData(byte b);

        public abstract String getID();

        public abstract void startDevice(String senderID);

        public virtual void setDeviceHandler(DeviceHandler deviceHandler)
        {
            this.deviceHandler = deviceHandler;
        }

        public abstract void stopDevice();

        /// <summary>
        /// Bytes go out one at a time in array order; a subclass can override this for bulk writes.
        /// </summary>
        public virtual void sendData(byte[] data)
        {
            foreach (byte b in data)
            {
                sendData(b);
            }
        }

        public abstract void setDestination(String dest);

        /// <summary>
        /// Only a leading "device" is removed after lower-casing. So a class named DeviceSerial
        /// gives "serial", while SerialDevice gives "serialdevice".
        /// </summary>
        public virtual String getType()
        {
            String type = GetType().Name.ToLower();
            if (type.StartsWith("device"))
            {
                type = type.Substring("device".Length);
            }
            return type;
        }

        protected void callListenersOnConnect()
        {
            deviceHandler.onConnect();
        }

        protected void callListenersOnDisconnect()
        {
            deviceHandler.onDisconnect();
        }

        public abstract void onEndBuffer();

        protected void callListenersOnEndBuffer()
        {
            deviceHandler.onEndBuffer();
        }

        protected void callListenersOnReceiveData(Byte b)
        {
            deviceHandler.onReceiveData(b);
        }        

        public virtual Scope getScope()
        {
            return scope;
        }

        public virtual void setScope(Scope scope)
        {
            this.scope = scope;
        }

        public virtual DeviceHandler getDeviceHandler()
        {
            return deviceHandler;
        }

        public virtual System.Text.Encoding getReadCharset()
        {
            return charset;
        }

        public virtual System.Text.Encoding getWriteCharset()
        {
            return charset;
        }

        public void setCharset(Encoding charset)
        {
            this.charset = charset;
        }

        /// <summary>
        /// Write-only; the value is read back through ReadCharset or WriteCharset.
        /// </summary>
        public Encoding Charset
        {
            set { setCharset(value); }
        }

        public virtual DeviceHandler DeviceHandler
        {
            get { return getDeviceHandler(); }
            set { setDeviceHandler(value); }
        }

        public virtual Encoding ReadCharset
        {
            get { return getReadCharset(); }
        }

        public abstract String Destination { set; }

        public virtual Scope Scope
        {
            get { return getScope(); }
            set { setScope(value); }
        }

        public virtual string Type
        {
            get { return getType(); }
        }

        public virtual Encoding WriteCharset
        {
            get { return getWriteCharset(); }
        }

        public abstract String ID { get; }     
    }
}
