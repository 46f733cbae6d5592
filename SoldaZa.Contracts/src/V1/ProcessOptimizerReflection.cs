/*
 * Exposes the protobuf file descriptor for the process optimizer proto through a read-only static
 * property that hands back a privately held static field.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace SoldaZa.Contracts.V1 {

[global::System.Diagnostics.DebuggerNonUserCodeAttribute]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
public static partial class ProcessOptimizerReflection {

  #region Descriptor
  /// <summary>File descriptor for soldaza/v1/process_optimizer.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    // Returns the stored field directly; the getter itself builds and caches nothing.
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  #endregion
}
}
#endregion Designer generated code
