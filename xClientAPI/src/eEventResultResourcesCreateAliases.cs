/*
 * Holds the request id, result and alias links of a create-aliases result event in protected
 * fields that the constructor sets once. Type returns E_RESULT_RESOURCES_CREATE_ALIASES_COMPLETE.
 */
namespace xClientAPI {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  public class eEventResultResourcesCreateAliases : eClientEvent, IDisposable {
    protected int requestId;
    protected eResourcesCreateAliasesResult result;
    protected eLinks aliases;
    public eEventResultResourcesCreateAliases(int requestId, eResourcesCreateAliasesResult result, eLinks aliases) {
      this.requestId = requestId;
      this.result = result;
      this.aliases = aliases;
    }
    
    public virtual eEventType Type() {
      return eEventType.E_RESULT_RESOURCES_CREATE_ALIASES_COMPLETE;
    }

    /// <summary>
    /// It does nothing, so disposing this event leaves aliases undisposed; the public Dispose also
    /// suppresses finalization.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
    }
    
    public void Dispose() {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
