/*
 * Builds fixed option lists: document type labels taken from localized resource strings, and the
 * actions offered on incoming and outgoing documents, each pairing a display name with an
 * ActionType. Every call returns a fresh list, so a caller may change its copy without affecting
 * later calls.
 */
using CalbeTra.BusinessLogic.Models;
using CalbeTra.Resources;

namespace CalbeTra.Helpers
{
    public static class Collections
    {
        public static List<string> GetDocumentTypes()
        {
            // The first entry is a literal rather than a resource string and comes ahead of the
            // individual type labels.
            var types = new List<string>
            {
                "Svi",
                Strings.KomercijalnaFaktura,
                Strings.KnjiznoOdobrenje,
                Strings.KnjiznoZaduzenje,
                Strings.KorigovanaFaktura,
                Strings.AvansnaFaktura,
                Strings.NepoznatTip
            };

            return types;
        }

        public static List<ActionModel> GetIncomingActions()
        {
            List<ActionModel> list = new()
            {
                new ActionModel(){ Name = Strings.DeclineDocument, Action = ActionType.Decline },
                new ActionModel(){ Name = Strings.DeleteDocument, Action = ActionType.Delete },
                new ActionModel(){ Name = Strings.AcceptDocument, Action = ActionType.Accept },
                new ActionModel(){ Name = Strings.SendToAccountant, Action = ActionType.SendToAccountant },
            };
            return list;
        }

        public static List<ActionModel> GetOutgoingActions()
        {
            // Send and Reject take the places that Decline and Accept hold in the incoming list,
            // while Delete and SendToAccountant appear in both lists.
            List<ActionModel> list = new()
            {
                new ActionModel(){ Name = Strings.SendDocument, Action = ActionType.Send },
                new ActionModel(){ Name = Strings.RejectDocument, Action = ActionType.Reject },
                new ActionModel(){ Name = Strings.DeleteDocument, Action = ActionType.Delete },
                new ActionModel(){ Name = Strings.SendToAccountant, Action = ActionType.SendToAccountant },
            };
            return list;
        }
    }
}
