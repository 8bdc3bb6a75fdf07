#region Using
using System;
#endregion

namespace Welbeza
{
    /// <summary>
    /// Error collector of the facades: the same ERRORCOLLECTION/ERROR XML as the engines'
    /// ALEngineError (AppendError, ErrorCollectionXML; null when nothing was appended).
    /// </summary>
    public class ALErrorCommon : Welbeza.Services.Engines.ALEngineError
    {
    }
}
