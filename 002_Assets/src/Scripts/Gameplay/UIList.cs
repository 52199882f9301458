/*
 * Builds cells under this transform from an ArrayList. For each item, Populate clones the first
 * prototype whose IListCell data type accepts it, activates the clone and passes the item to its
 * Init. Clear destroys earlier cells and hides the prototypes, which stay only as templates.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class UIList : MonoBehaviour
{
    public List<MonoBehaviour> Prototypes;
    
    [HideInInspector]
    public List<GameObject> Cells = new List<GameObject>();

    public virtual void Awake()
    {
        Clear();
    }

    /// <summary>
    /// With extendList true, new cells are appended after existing ones. If no prototype matches an
    /// item, GetPrototype returns null and the .gameObject access throws.
    /// </summary>
    public virtual void Populate( ArrayList info, bool extendList = false )
    {
        if ( !extendList )
        {
            Clear();
        }

        for ( int i = 0; i < info.Count; i++ )
        {
            GameObject cellObject = GameObject.Instantiate( GetPrototype( info[ i ] ).gameObject );
            Cells.Add( cellObject );

            cellObject.transform.SetParent( this.transform );
            cellObject.transform.localScale = Vector3.one;

            cellObject.gameObject.SetActive( true );

            IListCell listCell = cellObject.GetComponent( typeof( IListCell ) ) as IListCell;
            listCell.Init( info[ i ] );
        }
    }

    public virtual MonoBehaviour GetPrototype( object data )
    {
        foreach ( MonoBehaviour mb in Prototypes )
        {
            // The first match wins, so a prototype for a base type listed earlier hides prototypes
            // for derived types.
            if ( mb.GetComponent<IListCell>().GetDataType().IsInstanceOfType( data ) )
            {
                return mb;
            }
        }

        Debug.LogError( string.Format( "Unable to find cell prototype for type: {0}", data.GetType() ) );
        return null;
    }

    public void Clear()
    {
        foreach ( GameObject obj in Cells )
        {
            Destroy( obj );
        }
        Cells = new List<GameObject>();

        foreach ( MonoBehaviour mb in Prototypes )
        {
            mb.gameObject.SetActive( false );
        }
    }

}
