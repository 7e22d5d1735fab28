// Stand-in for the maker's shared library type Common.Core.Types.Tuples.Tuple, which can't be
// had: two read-only values.
namespace Common.Core.Types.Tuples
{
    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; }

        public T2 Item2 { get; }
    }
}
