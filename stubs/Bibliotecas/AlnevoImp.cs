// Stand-in for the maker's local case-search library (namespace AlnevoImp, class Buscador), which can't be had.
// A plain stand-in: ThreadBuscaAndamentos.cs only calls the parameterless constructor, which does nothing here.
namespace AlnevoImp
{
    public class Buscador
    {
        public Buscador()
        {
        }
    }
}
