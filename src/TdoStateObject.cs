using System;

namespace Tdo.Common
{
    /// <summary>
    /// This class encapsulates what is needed to perform an 
    /// asynchronous action: The callback method as well as the
    /// state of the action.  This class is *internal* and will only be 
    /// in the context of a async TdoCommand.
    /// </summary>
    [Serializable]
    class TdoStateObject
    {
        string pMethodName;
        AsyncCallback pcallBack;
        object pStateObject;
        Guid pAsyncCommandUniqueIdentifier;

        TdoStateObject()
        {
        }

        internal TdoStateObject(AsyncCallback callBack, object stateObject, String methodName)
        {
            pcallBack = callBack;
            pStateObject = stateObject;
            pMethodName = methodName;
            pAsyncCommandUniqueIdentifier = Guid.NewGuid();
        }

        /// <summary>
        /// Proerty getter for the callback method
        /// </summary>
        public AsyncCallback callBack
        {
            get{ return pcallBack;}
        }

        /// <summary>
        /// Proerty getter for the state object
        /// </summary>
        public object StateObject
        {
            get{ return pStateObject;}
        }

        /// <summary>
        /// Proerty getter for the command's unique identifier
        /// </summary>
        public Guid AsyncCommandUniqueIdentifier
        {
            get 
            { 
                return pAsyncCommandUniqueIdentifier;
            }
        }

        /// <summary>
        /// Proerty getter for the name of the asynchronous method
        /// </summary>
        public String MethodName
        {
            get { return pMethodName; }
        }
    }
}
