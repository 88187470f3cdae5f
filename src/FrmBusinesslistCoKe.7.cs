namespace Obsalin
{
	public partial class FrmBusinesslistCoKe : FrmWithCallBack
	{
	}
}
