using System.Collections.Generic;

/// <summary>
/// One day of the visitor schedule: the visitors who always come, and the pool the rest are drawn
/// from.
/// </summary>
[System.Serializable]
public class VisitorDay
{
    public List<VisitorData> fixedVisitors = new List<VisitorData>();
    public List<VisitorData> randomPool = new List<VisitorData>();
}
