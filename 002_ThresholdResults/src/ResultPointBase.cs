namespace ThresholdResults
{
  using Autodesk.Revit.DB;

  // This is a simple class that holds one of the coordinates for storage into
  // the DABase extensible storage and for later processing.
  public class ResultPointBase : System.IComparable
  {
    private XYZ location;

    public ResultPointBase(XYZ point)
    {
      this.location = point;
    }

    public XYZ Location
    {
      get { return this.location; }
      set { this.location = value; }
    }

    // Checks to see if the values are sorted from low to high.
    // It has to be a public function using the standard .NET  CompareTo definition.
    // The IComparable interface had to be added inorder for Arrays.Sort(t); to work.
    public int CompareTo(object obj)
    {
      int returnValue = -1;

      ResultPointBase resultPoint = obj as ResultPointBase;
      if (resultPoint != null)
      {
        if (this.Location.IsAlmostEqualTo(resultPoint.Location))
        {
          returnValue = 0;
        }
        else
        {
          // Low to high by Z, then Y, then X.
          returnValue = this.Location.Z != resultPoint.Location.Z ? this.Location.Z.CompareTo(resultPoint.Location.Z)
            : this.Location.Y != resultPoint.Location.Y ? this.Location.Y.CompareTo(resultPoint.Location.Y) : this.Location.X.CompareTo(resultPoint.Location.X);
        }
      }
      else
      {
        returnValue = 1;
      }
      return returnValue;
    }

    // Points at almost the same location are the same point, so IndexOf finds a point already
    // stored and the results of several jobs for it merge.
    public override bool Equals(object obj)
    {
      return CompareTo(obj) == 0;
    }

    // Almost equal points must hash alike, so all points share one hash.
    public override int GetHashCode()
    {
      return 0;
    }
  }
}
