/*
 * Wraps one OlxUserData instance behind Data, which stays null after construction.
 */
namespace Obsalin
{
	public class OlxUser
	{
		private OlxUserData _data;

		public OlxUserData Data
		{
			get { return _data; }
			set { _data = value; }
		}

		public OlxUser()
		{
		}
	}
}
