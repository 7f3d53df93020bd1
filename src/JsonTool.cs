/*
 * Converts lists of shop Products to and from MiniJSON text, using nine fixed keys. Serialize
 * copies each product's fields into a dictionary and writes the list as a JSON array. Deserialize
 * expects a top-level array of objects that hold all nine keys; a missing key throws
 * KeyNotFoundException. id, idUser and obj are read back as strings and count as an int. The
 * update fields and group keep whatever object type the parser produced.
 */
using Product = Norveren.Cloud.Shop.Product;
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;

public class JsonTool {

    public string Serialize(List<Product> things)
    {
        // Key names here must match the ones Deserialize reads.
        List<Dictionary<string, object>> thing_list = new List<Dictionary<string, object>>();
        foreach (Product thing in things)
        {
            Dictionary<string, object> dicT = new Dictionary<string, object>();
            dicT.Add("id", thing.id);
            dicT.Add("idUser", thing.idUser);
            dicT.Add("obj", thing.obj);
            dicT.Add("count", thing.count);
            dicT.Add("updateLast", thing.updateLast);
            dicT.Add("updateInterval", thing.updateInterval);
            dicT.Add("updateStep", thing.updateStep);
            dicT.Add("updateMax", thing.updateMax);
            dicT.Add("group", thing.group);

            thing_list.Add(dicT);
        }
        return Json.Serialize(thing_list);
    }

    public List<Product> Deserialize(string assetThings)
    {
        List<Product> things = new List<Product>();

        List< System.Object > thing_list = new List< System.Object >();
        // The cast requires the text to be a JSON array.
        thing_list = ( List< System.Object > ) Json.Deserialize(assetThings);

        foreach (System.Object item in thing_list)
        {
            Dictionary< string, System.Object > dicT = new Dictionary< string, System.Object >();
            dicT = ( Dictionary< string, System.Object > ) item;

            Product thing = new Product();
            thing.id = dicT["id"].ToString();
            thing.idUser = dicT["idUser"].ToString();
            thing.obj = dicT["obj"].ToString();
            // Convert.ToInt32 accepts the integer type the parser returns. For example, a stored 5
            // is read back as the int 5.
            thing.count = System.Convert.ToInt32(dicT["count"]);
            // Stored as parsed objects with no conversion, so their runtime type is whatever the
            // JSON parser chose.
            thing.updateLast = dicT["updateLast"];
            thing.updateInterval = dicT["updateInterval"];
            thing.updateStep = dicT["updateStep"];
            thing.updateMax = dicT["updateMax"];
            thing.group = dicT["group"];
            things.Add(thing);
        }

        return things;
    }
}
