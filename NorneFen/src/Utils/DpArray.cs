/*
 * Wraps an ArrayList so parsed JSON arrays can be filled with AddElement and enumerated in
 * insertion order.
 */
using System.Collections;

namespace NorneFen.Utils
{
    public class DpArray:IEnumerable
    {
        public void AddElement(object el)
        {
            elements.Add(el);
        }

        public IEnumerator GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        ArrayList elements = new ArrayList();
    }
}
