namespace AlteTec.Rpc
{
    #region Namespace Imports

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using AlteTec.Message;
    using AlteTec.Processors;
    using Elravo.Utils.Data;
    using Elravo.Utils.Qml;

    #endregion

    /// <summary>
    /// Abstract implementation for RPC message handling
    /// </summary>
    public abstract class RpcImplementation
    {
        #region Constants

        /// <summary>
        /// Attribute Name: Value
        /// </summary>
        public const string AttrValue = "Value";

        /// <summary>
        /// Attribute Name: Name
        /// </summary>
        public const string AttrName = "Name";

        /// <summary>
        /// Attribute Name: Id
        /// </summary>
        public const string AttrId = "Id";

        /// <summary>
        /// Attribute Name: Null
        /// </summary>
        public const string AttrNull = "N";

        /// <summary>
        /// Tag Name: Root Element (Response)
        /// </summary>
        public const string TagRootNode = "Response";

        /// <summary>
        /// Tag Name: Envelope node
        /// </summary>
        public const string TagEnvelopeNode = "Envelope";
        
        /// <summary>
        /// Tag Name: StatusCode node
        /// </summary>
        public const string TagStatusCode = "StatusCode";

        /// <summary>
        /// Tag Name: CommandName node
        /// </summary>
        public const string TagCommandName = "CommandName";

        /// <summary>
        /// Tag Name: ErrorText node
        /// </summary>
        public const string TagErrorText = "ErrorText";

        /// <summary>
        /// Tag Name: ServerTime Node
        /// </summary>
        public const string TagServerTime = "ServerTime";

        /// <summary>
        /// Tag Name: ExecutionTime node
        /// </summary>
        public const string TagExecutionTime = "ExecutionTime";

        /// <summary>
        /// Tag Name: Tags node
        /// </summary>
        public const string TagErrorTags = "Tags";

        /// <summary>
        /// Tag Name: Content node
        /// </summary>
        public const string TagContent = "Content";
        #endregion

        #region Members

        /// <summary>
        /// The request context
        /// </summary>
        protected readonly RequestContext mContext;

        /// <summary>
        /// The response envelope
        /// </summary>
        protected readonly ResponseEnvelope mEnvelope;

        /// <summary>
        /// The response payload
        /// </summary>
        protected readonly ResponsePayload mPayload;
        
        /// <summary>
        /// Flag if the object was created standalohne of an other RPC Message
        /// </summary>
        private readonly bool mStandalone;

        /// <summary>
        /// The Us-En Culture
        /// </summary>
        private readonly CultureInfo mUsCulture;
        #endregion

        #region Abstract Methods

        /// <summary>
        /// The actual processing
        /// </summary>
        /// <returns>The result of the processing</returns>
        protected abstract MessageBase DoWork();
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the context
        /// </summary>
        public RequestContext Context
        {
            get
            {
                return mContext;
            }
        }

        /// <summary>
        /// Gets the processor that handles the request
        /// </summary>
        public ProcessorBase Processor
        {
            get
            {
                // The processor always comes from the context, which both constructors set.
                return this.mContext.Processor;
            }
        }

        /// <summary>
        /// Gets or sets if we allow response contents to be compressed
        /// </summary>
        public bool AllowCompression { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Executes the command without prior RPC Message execution.
        /// </summary>
        public void Execute()
        {
            // Only an instance that owns its envelope may build a response. An instance sharing
            // another's envelope must go through IncludePayload so the owner builds it.
            if (!this.mStandalone)
            {
                throw new Exception("Object was not created standalone so you only can call IncludePayload");
            }

            MessageBase lMessageBase = null;
            try
            {
                // Exceptions from DoWork are turned into a status in the envelope instead of
                // propagating to the caller.
                lMessageBase = DoWork();
            }
            catch (Exception lException)
            {
                // After a failure the partial content is dropped and compression is turned off, so
                // the response carries only the status and error text.
                AllowCompression = false;
                mPayload.ContentFrags.Clear();
                // An AbortProcessingException carries a deliberate status code. Any other
                // exception is reported as ExceptionCatched, with its full ToString text including
                // the stack trace.
                if (!(lException is AbortProcessingException))
                {
                    mEnvelope.StatusCode = RpcStatusCodes.ExceptionCatched;
                    mEnvelope.ErrorText = lException.ToString();
                }
                else
                {
                    AbortProcessingException lAbortException = ((AbortProcessingException)lException);
                    mEnvelope.StatusCode = lAbortException.StatusCode;
                    string lTmp = lAbortException.Message;
                    // An abort with an empty message keeps whatever ErrorText was already set.
                    if (!string.IsNullOrEmpty(lTmp))
                    {
                        mEnvelope.ErrorText = lTmp;
                    }
                }
            }

            // A message returned by DoWork that differs from the current response replaces it, and
            // the envelope and payload are discarded. Returning null or the existing response
            // leads to building an RpcMessage.
            if (lMessageBase != null && !ReferenceEquals(lMessageBase, mContext.Response))
            {
                // DoWork() overrode the default response
                mContext.Response = lMessageBase;
                return;
            }

            // Create response from envelope and payload
            mContext.Response = new RpcMessage(this.mContext.Processor, mEnvelope, mPayload, TagRootNode, AllowCompression);
        }
        
        /// <summary>
        /// Includes the payload in the callers response
        /// </summary>
        public void IncludePayload()
        {
            // This is the reverse of Execute's guard: a standalone instance has no owner whose
            // response it could extend.
            if (this.mStandalone)
            {
                throw new Exception("Object was created standalone so we can't include it in an others response");
            }

            // The return value is ignored, and the work only writes into the shared envelope and
            // payload. Exceptions propagate to the owner's Execute, which records them.
            DoWork();
        }

        /// <summary>
        /// Checks that the given parameters are present in the request
        /// </summary>
        /// <param name="aParams">List of mandatory parameters</param>
        public void CheckMandatoryParams(params string[] aParams)
        {
            // By default an empty string counts as missing.
            CheckMandatoryParams(true, aParams);
        }

        /// <summary>
        /// Checks that the given parameters are present in the request
        /// </summary>
        /// <param name="aConsiderEmptyAsMissing">True to consider empty params as missing. In this case they will be evaluated as MandatoryParameterMissing.</param>
        /// <param name="aParams">List of mandatory parameters</param>
        public void CheckMandatoryParams(bool aConsiderEmptyAsMissing, params string[] aParams)
        {
            StringBuilder lResult = new StringBuilder();

            foreach (string lParam in aParams)
            {
                // A parameter that is absent reads as null through the default argument.
                string lValue = mContext.Properties[lParam, null];
                if (lValue == null || (aConsiderEmptyAsMissing && lValue == string.Empty))
                {
                    // All missing names are collected before a single throw, one per
                    // CRLF-separated line. Missing "a" and "b" gives two lines in one exception.
                    if (lResult.Length > 0)
                    {
                        lResult.Append("\r\n");
                    }
                    lResult.Append(string.Format("Mandatory parameter '{0}' missing.", lParam));
                }
            }

            if (lResult.Length > 0)
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing, lResult.ToString());
            }
        }

        /// <summary>
        /// Gets a long value by parameter
        /// </summary>
        /// <param name="aParamName">Parameter name</param>
        /// <returns>The long value</returns>
        public long GetMandatoryLong(string aParamName)
        {
            // An absent parameter gives MandatoryParameterMissing. A present but non-numeric one
            // has already thrown NotANumber inside GetOptionalLong.
            long? lResult = this.GetOptionalLong(aParamName);

            if (lResult.HasValue)
            {
                return lResult.Value;
            }
            else
            {
                throw new AbortProcessingException(RpcStatusCodes.MandatoryParameterMissing, "Parameter '{0}' is missing", aParamName);
            }
        }

        /// <summary>
        /// Gets an optional long value by parameter
        /// </summary>
        /// <param name="aParamName">Parameter name</param>
        /// <returns>The long value or null if the parameter is missing</returns>
        public long? GetOptionalLong(string aParamName)
        {
            string lValue = mContext.Properties[aParamName, null];
            if (lValue == null)
            {
                return null;
            }

            long lResult;
            // An empty string is not null, so it reaches TryParse, fails and raises NotANumber
            // instead of counting as missing.
            if (!long.TryParse(lValue, out lResult))
            {
                throw new AbortProcessingException(RpcStatusCodes.NotANumber, "Parameter '{0}': '{1}' is not a valid number", aParamName, lValue);
            }

            return lResult;
        }
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Creates a new RPC implementation with the same contexts and envelope as another instance
        /// </summary>
        /// <param name="aOther">The other instance</param>
        protected RpcImplementation(RpcImplementation aOther)
        {
            // The envelope, payload and context are shared by reference, so writes from this
            // instance land in the other instance's response.
            this.mEnvelope = aOther.mEnvelope;
            this.mPayload = aOther.mPayload;
            this.mContext = aOther.mContext;
            this.mUsCulture = CultureInfo.CreateSpecificCulture("en");
            this.mStandalone = false;
            AllowCompression = true;
        }

        /// <summary>
        /// Creates a new RPC implementation
        /// </summary>
        /// <param name="aContext">The actual context of the message exchange</param>
        protected RpcImplementation(RequestContext aContext)
        {
            this.mContext = aContext;
            this.mEnvelope = new ResponseEnvelope();
            this.mPayload = new ResponsePayload();

            // The status starts as NoError. Within this class only Execute's catch changes it.
            this.mEnvelope.StatusCode = RpcStatusCodes.NoError;
            // The request message must implement ICommandMessage. Otherwise the cast yields null
            // and reading Command throws a NullReferenceException.
            this.mEnvelope.CommandName = (mContext.Message as ICommandMessage).Command;
            this.mStandalone = true;
            this.mUsCulture = CultureInfo.CreateSpecificCulture("en");
            AllowCompression = true;
        }
        #endregion
    }
}
