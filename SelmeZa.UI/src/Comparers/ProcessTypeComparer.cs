using System.Collections;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Comparers
{
    /// <summary>
    /// Porovnatelka pro kategorii procesů
    /// </summary>
    public class ProcessTypeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // Pokud jsou očekávané hodnoty, porovnáváme je
            if (x is ProcessType type1 && y is ProcessType type2)
            {
                // Compares enum names as text, so the order is alphabetical, not by numeric value.
                return Comparer.Default.Compare(type1.ToString(), type2.ToString());
            }
            // Non-ProcessType values fall back to the default comparer, which needs IComparable
            // operands.
            return Comparer.Default.Compare(x, y);
        }
    }
}
