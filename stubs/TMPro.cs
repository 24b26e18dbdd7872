// Stand-in for TextMeshPro (namespace TMPro): the text component the game writes to.
namespace TMPro
{
	public class TMP_Text : UnityEngine.UI.Graphic
	{
		public string text = "";
	}

	public class TextMeshProUGUI : TMP_Text { }
}
