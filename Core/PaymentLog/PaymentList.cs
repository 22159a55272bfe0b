/*
 * Holds payment records and groups them into a serializable list. PaymentItem carries one
 * payment's identifiers, amounts, result texts and flags. PaymentList stores items through Add and
 * exposes them by index, count and enumeration under the non-generic ICollection contract.
 */
using System;
using System.Collections;

namespace Norbevik.Core.PaymentLog
{

	/// <summary>
	/// Container for payment info.
	/// </summary>
	[Serializable]
	public class PaymentItem
	{
		public int LogPaymentID;
		public int TransactionID;
		public int SessionID;
		public int ServiceType;
		public int PortalType;		
		public string ConfirmationNo = string.Empty;
		public string ServiceDesc = string.Empty;
		public string PortalDesc = string.Empty;		
		public string ProcessStep = string.Empty;	
		public string PaymentType = string.Empty;					
		public string HostAcctNo = string.Empty;	
		public string BankAcctNo = string.Empty;	
		public string ExpDate = string.Empty;	
		public double Amount = 0.0;
		public double Surcharge = 0.0;
		public double Total = 0.0;
		public string CheckNo = string.Empty;			
		public string Info1 = string.Empty;	
		public string Info2 = string.Empty;				
		public string VeriSignResult = string.Empty;
		public string ProcessorResult = string.Empty;			
		public string ApprovalCode = string.Empty;	
		public string ProcessorRecNo = string.Empty;								
		public string HostResponse = string.Empty;						
		public bool ProcessorAppr = false;	
		public bool HostAppr = false;
		public bool Exported = false;					
		/// <summary>
		/// Both timestamps take the local clock time when the item is constructed, so an item
		/// reports an ExportDate even while Exported is false.
		/// </summary>
		public DateTime ExportDate = DateTime.Now;								
		public DateTime InsertDate = DateTime.Now;

	}

	
	/// <summary>
	/// Summary description for PaymentList.
	/// </summary>
	[Serializable]
	public class PaymentList : ICollection 
	{

        /// <summary>
        /// Untyped storage that only Add writes to, so every element is a PaymentItem or null.
        /// </summary>
        private ArrayList PaymentArray = new ArrayList();

		public PaymentItem this[int index]  
		{
            // An index outside 0 to Count-1 makes ArrayList throw ArgumentOutOfRangeException.
            get { return (PaymentItem) PaymentArray[index]; }
		}
		#region ICollection Members

        public void CopyTo(Array a, int index) 
        {
            PaymentArray.CopyTo(a, index);
        }

		public int Count
		{
            get { return PaymentArray.Count; }
		}

		public object SyncRoot
		{
			// The list returns itself as the lock object and reports no synchronization of its
			// own.
			get { return this; } 			
		}

		public bool IsSynchronized
		{
			get { return false; } 
		}

        public IEnumerator GetEnumerator() 
        {
            return PaymentArray.GetEnumerator();
        }



		#endregion

        public void Add(PaymentItem newPaymentItem) 
        {
            PaymentArray.Add(newPaymentItem);
        }
    }
}
