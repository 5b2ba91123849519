/*
 * Gives each view model a Guid created once in its constructor and exposed through MyId, used to
 * address messages to one instance.
 */
using GalaSoft.MvvmLight;
using System;

namespace TelriVio.ViewModelUtils
{
    public class BoardViewModelBase : ViewModelBase
    {
        private readonly Guid mMyId;
        public Guid MyId
        {
            get
            {
                return mMyId;
            }

           
        }

        public BoardViewModelBase() : base()
        {
            mMyId = Guid.NewGuid();
        }


    }
}
