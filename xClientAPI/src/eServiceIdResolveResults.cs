/*
 * Copies the given sequence into a list once at construction, so a lazy source such as AsEvent's
 * Select is enumerated there. Get casts the uint index to int, and an index at or past Count
 * throws ArgumentOutOfRangeException.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public class eServiceIdResolveResults {
    private readonly System.Collections.Generic.List<eServiceIdResolveResult> items;

    internal eServiceIdResolveResults(System.Collections.Generic.IEnumerable<eServiceIdResolveResult> results) {
      items = new System.Collections.Generic.List<eServiceIdResolveResult>(results);
    }

    public virtual ulong Count() {
      return (ulong)items.Count;
    }

    public virtual eServiceIdResolveResult Get(uint index) {
      return items[(int)index];
    }
  }
}
