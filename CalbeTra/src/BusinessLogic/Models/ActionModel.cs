/*
 * Pairs a display name with an ActionType value.
 */
using CalbeTra.Helpers;

namespace CalbeTra.BusinessLogic.Models
{
    public class ActionModel
    {
        public string Name { get; set; }
        public ActionType Action { get; set; }
    }
}
