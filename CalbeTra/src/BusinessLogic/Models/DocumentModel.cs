/*
 * Holds one document's data for display, with DisplayName attributes supplying the column labels.
 * Only IsSelected goes through BindableBase.SetProperty, so changes to the other properties do not
 * notify bound views. A new instance has FileType Outgoing, because that member has the value 0.
 */
using CalbeTra.Helpers;
using Prism.Mvvm;
using System;
using System.ComponentModel;

namespace CalbeTra.BusinessLogic.Models
{
    public class DocumentModel : BindableBase
    {
        #region Public properties

        public int Id { get; set; }
        public int SefId { get; set; }

        [DisplayName("Naziv datoteke")]
        public string Name { get; set; }

        [DisplayName("Broj dokumenta")]
        public string DocumentNumber { get; set; }

        [DisplayName("Tip dokumenta")]
        public DocType Type { get; set; }

        [DisplayName("Pošiljalac")]
        public string SenderOrReceiver { get; set; }

        [DisplayName("Datum")]
        public DateTime? Date { get; set; }

        public string StatusMessage { get; set; }

        [DisplayName("Status")]
        public DocStatus StatusType { get; set; }

        public FileType FileType { get; set; }
        public string PdfFile { get; set; }
        public string UBLFile { get; set; }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }

        public string Status
        {
            // Joins the enum name and the message with a pipe; for example, Sent with a null
            // message gives "Sent|". Because it is computed, it raises no change notice of its
            // own.
            get { return $"{StatusType}|{StatusMessage}"; }
        }

        public bool Sent { get; set; }
        #endregion
    }
}
