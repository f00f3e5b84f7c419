namespace xClientAPI {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  /// <summary>
  /// Holds eLink items in a list; disposing this object clears that list.
  /// </summary>
  public class eLinks : IDisposable {
    private readonly System.Collections.Generic.List<eLink> items = new System.Collections.Generic.List<eLink>();
    
    private void Initialize() {
    }
    
    /// <summary>
    /// Count reads the list size directly, widened to ulong; an empty list gives 0.
    /// </summary>
    public virtual ulong Count() {
      return ((ulong)(items.Count));
    }
    
    public virtual void Add(eLink item) {
      // Appending keeps the items in the order they were added.
      items.Add(item);
    }
    
    [HandleProcessCorruptedStateExceptions()]
    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        try {
        }
        finally {
          items.Clear();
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
