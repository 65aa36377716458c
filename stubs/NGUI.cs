// Stand-in for NGUI's UILabel and UISlicedSprite: a label measures its text, one unit a character wide and
// one a line high; nothing is drawn.
using System.Linq;
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;

    public Vector2 relativeSize
    {
        get
        {
            string[] lines = text.Split('\n');
            return new Vector2(lines.Max(line => line.Length), lines.Length);
        }
    }
}

public class UISlicedSprite : MonoBehaviour
{
}
