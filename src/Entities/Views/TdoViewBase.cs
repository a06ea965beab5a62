using System;

namespace Tdo.Common.Entities.Views
{
    /// <summary>
    /// This class represents the base for all TdoView objects.  When defining 
    /// a new view use this class to inherit from. 
    /// </summary>
    [Serializable, CLSCompliant(true)]
    public class TdoViewBase : TdoEntityBase, ITdoView
    {
        /// <summary>
        /// Defuat constructor. 
        /// </summary>
        public TdoViewBase()
        {
        }
    }
}
