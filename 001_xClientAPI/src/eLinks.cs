namespace xClientAPI {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  /// <summary>
  /// Holds eLink items in an STL/CLR list; disposing this object disposes that list.
  /// </summary>
  public class eLinks : IDisposable {
    private readonly cliext.eo items;
    
    private void Initialize() {
    }
    
    /// <summary>
    /// Count reads the list size directly, widened to ulong; an empty list gives 0.
    /// </summary>
    public virtual ulong Count() {
      return ((ulong)(((cliext.impl.el)(items))._Mysize));
    }
    
    public virtual void Add(eLink item) {
      cliext.eo current = items;
      cliext.impl.el list = (cliext.impl.el)current;
      // Inserting one element at position _Mysize appends it, so items keep the order they were
      // added.
      list.insert_n(list._Mysize, 1, item);
    }
    
    [HandleProcessCorruptedStateExceptions()]
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        try {
        }
        finally {
          ((IDisposable)items).Dispose();
        }
      }
    }
    
    /// <summary>
    /// Suppressing finalization is needed because the object is already cleaned up by the explicit
    /// call.
    /// </summary>
    public void Dispose() {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
