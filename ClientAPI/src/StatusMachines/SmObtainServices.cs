/*
 * Runs one request for the service ids of a set of e-mail addresses and reports the outcome once.
 * Start passes the addresses as strings to the client manager's ObtainServiceIds through
 * StartMethod. The first event says whether the request started, and the second carries the
 * result. Each of the two failure paths and the success path ends by setting the status, recording
 * the finish result, calling the caller's callback and raising Finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientAPI.StatusMachines {
    using Interfaces;
    using xClientAPI;
    using ClientTypes;
    
    internal class SmObtainServices : ManagerEventRouter, IStatusMachine, IDisposable, 
        IEventHandler<eEventRequestStartResultServiceIds>, 
        IEventHandler<eEventResultServiceIds>
    {
        public event EventHandler Finish;
        private readonly IEnumerable<EmailAddress> emails;
        private readonly OperationResultHandler<IServices> operationResult;
        public SmObtainServices(RdClientManagerImpl manager, IEnumerable<EmailAddress> emails, OperationResultHandler<IServices> operationResult) : base(manager) {
            this.emails = emails;
            this.operationResult = operationResult;
        }
        void IStatusMachine.Start(){
            // The address sequence is enumerated here, at Start, not when the machine is built.
            var emailAddresses = emails.Select(a => a.ToString()).ToArray();
            StartMethod(manager.ClientManager.ObtainServiceIds, emailAddresses);
        }
        public override string ToString(){
            return "ObtainServices";
        }
        void IEventHandler<eEventRequestStartResultServiceIds>.HandleEvent(eEventRequestStartResultServiceIds clientEvent){
            if (!clientEvent.IsStarted()) {
                RaiseFailed(ClientTypes.TypesExt.CreateError(clientEvent));
                return;
            }

            NextStatus(OperationStatusEnum.Started);
        }
        void IEventHandler<eEventResultServiceIds>.HandleEvent(eEventResultServiceIds clientEvent){
            var clientResult = clientEvent.Result();
            if (!clientResult.IsSuccess()) {
                // AsResultCode turns the native result into its ResultsEnum code, or into the
                // native value itself if it has none, before the error is built for this request.
                RaiseFailed(ClientTypes.TypesExt.Cast(clientResult.AsResultCode().CreateError(RequestId), DateTime.MinValue));
                return;
            }

            RaiseSucceed(new ServiceIdsImpl(clientEvent.UserServicesResults()));
        }
        private void RaiseSucceed(IServices services){
            // The status and finish result are set before the callback and Finish run; either
            // callback may be null, and then it is skipped.
            NextStatus(OperationStatusEnum.Successful);

            var result = services.CreateResult();
            SetFinish(result);
            operationResult?.Invoke(result);
            Finish?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseFailed(IResult error) {
            FailStatus();
            SetFinish(error);
            operationResult?.Invoke(error.Cast<IServices>());
            Finish?.Invoke(this, EventArgs.Empty);
        }
    }
}
