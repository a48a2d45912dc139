namespace AlteTec
{
    #region Namespace Imports

    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// A list of target client pids
    /// </summary>
    public class TargetList : List<int>
    {
        #region Constructor and Destructor
        #endregion
    }
}
