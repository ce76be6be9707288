using System;
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.workflow
{
    public class StatusMessage
    {
        private long timeStamp; //timestamp in milliseconds 
        private State state; //state of the action was executed

        private String msgCode = "";
        private String message = "";
        private IList<Object> parameters = new List<Object>();

        /// <summary> </summary>
        /// <param name="state"> state of the action executed to generate this message</param>
        /// <param name="code">message code (e.g. near transaction.processstatusmessage.validationFailed)</param>
        /// <param name="message">if no text is available for the code, this text is displayed.</param>
        /// <param name="parameter">a list of parameters given to the "code" with {1}, {2}...
        /// parameter that shouldn't be replaced by the normal display and should be replaced first, should
        /// be named with a "!-" as prefix (e.g. permissionDenied('!-noPermission','update','loan','user'))
        /// </param>
        public StatusMessage(State state, String code, String message, params Object[] parameter)
        {
            // Ticks divided by 10000 gives milliseconds counted from the year 1 UTC, not from the
            // Unix epoch.
            timeStamp = DateTime.UtcNow.Ticks / 10000L;
            this.state = state;
            msgCode = code;
            this.message = message;
            // A null passed as the only argument for params makes the array itself null, and this
            // loop then throws.
            foreach (Object o in parameter)
            {
                parameters.Add(o);
            }
        }

        public State getState()
        {
            return state;
        }

        public String getMsgCode()
        {
            return msgCode;
        }

        public void setMsgCode(String msgCode)
        {
            this.msgCode = msgCode;
        }

        public String getMessage()
        {
            return message;
        }

        public void setMessage(String message)
        {
            this.message = message;
        }

        public IList<Object> getParameters()
        {
            return parameters;
        }

        /// <summary>
        /// The list is stored as given, with no copy.
        /// </summary>
        public void setParameters(IList<Object> parameters)
        {
            this.parameters = parameters;
        }

        public void setState(State state)
        {
            this.state = state;
        }

        public long getTimeStamp()
        {
            return timeStamp;
        }

        public void setTimeStamp(long timeStamp)
        {
            this.timeStamp = timeStamp;
        }

        //< pure java style methods

        /// <see cref="StatusMessage.getMessage()"/> 
        public String Message
        {
            get
            {
                return getMessage();
            }
            set
            {
                setMessage(value);
            }
        }

        /// <see cref="StatusMessage.getMsgCode()"/> 
        public String MsgCode
        {
            get
            {
                return getMsgCode();
            }
            set
            {
                setMsgCode(value);
            }
        }



        /// <see cref="StatusMessage.getParameters()"/> 
        public IList<Object> Parameters
        {
            get
            {
                return getParameters();
            }
            set
            {
                setParameters(value);
            }
        }

        /// <see cref="StatusMessage.getState()"/> 
        public State State
        {
            get
            {
                return getState();
            }
            set
            {
                setState(value);
            }
        }


        /// <see cref="StatusMessage.getTimeStamp()"/> 
        public long TimeStamp
        {
            get
            {
                return getTimeStamp();
            }
            set
            {
                setTimeStamp(value);
            }
        }


        //> pure java style methods
    }
}
