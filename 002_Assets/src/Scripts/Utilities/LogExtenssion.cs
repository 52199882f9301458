/*
 * Wraps a string in a rich-text color tag holding the colour's RGBA hex; for example, Color.cyan
 * gives <color=#00FFFFFF>.
 */
using UnityEngine;

public static class LogExtenssion
{
    public static string Colored( this string message, Color color )
{
    return string.Format( "<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGBA( color ), message );
    }

    public static void Example()
    {
        Debug.Log( Colored( "Cyan message", Color.cyan ) );
        Debug.Log( Colored( "Green message", Color.green ) );
        Debug.Log( Colored( "Yellow message", Color.yellow ) );

    }
}
