/*
 * Declares an assembly-internal exception that carries only a message to its base.
 */
using System;

using VaultLib;

namespace VaultClientOperationsLib
{
   internal class VCDiffException : Exception
   {
      public VCDiffException(string message) : base(message)
      {
      }
   }
}
