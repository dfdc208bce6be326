/*
 * Declares an empty class whose protected Execute method does nothing.
 */
namespace Garmerio
{
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
