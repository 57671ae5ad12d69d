/*
 * Defines a duplex WCF contract for printing reports and working a cash drawer, with drawer state
 * changes pushed back through the callback contract.
 */
using System.ServiceModel;

namespace PosHardwareServices
{
    public enum CashDrawerState
    {
        Closed = 0,
        Open = 1
    }

    [ServiceContract(CallbackContract = typeof(IPosHardwareServiceCallback))]
    public interface IPosHardwareService
    {
        [OperationContract]
        void PrintReport(Report report);

        /// <summary>
        /// One-way, so the caller gets no reply and no fault back from this operation.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OpenCashDrawer();

        [OperationContract]
        CashDrawerState FetchCashDrawerSate();
    }

    public interface IPosHardwareServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void NotifyCashDrawerStateChanged(CashDrawerState state);
    }
}
