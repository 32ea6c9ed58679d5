/*
 * Declares an empty class whose only member is a parameterless constructor that does nothing.
 */
namespace FrimsFormDataLib.DB
{
	public class FomDataDbPro
	{
		public FomDataDbPro()
		{
        }
    }
}
