using System;

// A cell of a UIList: the list picks the prototype whose data type matches the item, then hands it the item.
public interface IListCell
{
    void Init(object data);

    Type GetDataType();
}
