// Stand-in of the NGUI UI library: UIGrid, which lays its children out in rows or columns of fixed cells.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places its active children on a grid of cellWidth x cellHeight cells, maxPerLine to a line (0
/// means one line), optionally sorted by name. It does so when it starts, when Reposition() is
/// called, and on the next Update after repositionNow is set.
/// </summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sorted = false;
    public bool repositionNow = false;

    private void Start()
    {
        Reposition();
    }

    private void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition()
    {
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                children.Add(child);
            }
        }

        if (sorted)
        {
            children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }

        int column = 0;
        int line = 0;
        foreach (Transform child in children)
        {
            float depth = child.localPosition.z;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * column, -cellHeight * line, depth)
                : new Vector3(cellWidth * line, -cellHeight * column, depth);

            column++;
            if (maxPerLine > 0 && column >= maxPerLine)
            {
                column = 0;
                line++;
            }
        }
    }
}
