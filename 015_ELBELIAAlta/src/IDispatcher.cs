/*
 * Runs actions through a dispatcher with Invoke or BeginInvoke, and checks access.
 */
using System;

namespace ELBELIA.Alta
{
    public interface IDispatcher
    {
        void Invoke(Action action);
        void BeginInvoke(Action action);
        bool CheckAccess();
    }
}
