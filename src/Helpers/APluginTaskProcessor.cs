/*
 * Serves as an abstract base for cheque task processors: every member that IChequeTaskProcessor
 * requires gets a default body here, so a subclass only overrides the hooks it cares about. The
 * two methods returning BeforeDoChequeActionResult return a newly constructed default result, and
 * all other hooks have empty bodies. Members marked virtual can be overridden, but the Ffd11
 * correction hooks, the AfterDoChequeAction overload taking IOperationService and IsPrimary are
 * not virtual, so a subclass can only hide them.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace Helpers
{
    public abstract class APluginTaskProcessor : IChequeTaskProcessor
    {
        public virtual BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            // Built with the parameterless constructor, so the caller gets that type's defaults
            // unless a subclass overrides this method.
            return new BeforeDoChequeActionResult();
        }

        public virtual void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device,
            IViewManager viewManager)
        {
        }

        public virtual void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public virtual void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public virtual void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession,
            IUser cashier, IViewManager viewManager)
        {
        }

        /// <summary>
        /// sumToPayOut is passed by ref so an override can change the amount; this default leaves
        /// it as given.
        /// </summary>
        public virtual void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut,
            bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public virtual void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser,
            IViewManager viewManager)
        {
        }

        public virtual void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public virtual void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result,
            IViewManager viewManager)
        {
        }

        public virtual void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result,
            IViewManager viewManager)
        {
        }

        public virtual void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser,
            IViewManager viewManager)
        {
        }

        public virtual void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        /// <summary>
        /// Not virtual. A subclass declaring the same signature hides this member, and interface
        /// calls keep reaching this body unless the subclass re-implements the interface.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(
            Ffd11CorrectionTask correctionTask,
            ICashRegisterInfo device, IViewManager viewManager)
        {
            return new BeforeDoChequeActionResult();
        }

        /// <summary>
        /// Unlike the virtual overload above that lacks IOperationService, this one cannot be
        /// overridden.
        /// </summary>
        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device,
            IOperationService operationService, IViewManager viewManager)
        {
        }

        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result,
            ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        /// <summary>
        /// Reports false for every subclass, since the property is not virtual.
        /// </summary>
        public bool IsPrimary => false;
    }
}
