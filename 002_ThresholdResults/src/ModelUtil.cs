using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;


namespace ThresholdResults
{
  /// <summary>
  /// Static Model Utilities
  /// </summary>
  public class ModelUtil
  {
    /// <summary>
    /// Static fields are shared by every caller in the session, so whatever sets them last is what
    /// all users see.
    /// </summary>
    public static Document _revitDocument;
    public static UIApplication _revitUIApp;
    public static UIDocument _revitUIDoc;

    /// <summary>
    /// Start transaction
    /// </summary>
    /// <param name="doc"> current document</param>
    /// <returns> transaction</returns>
    public static Transaction StartModify(Document doc, string name = "generic")
    {
      // Starts the transaction only when the document can be edited and no other transaction is
      // open. Otherwise it comes back unstarted, so calls inside an outer transaction join that
      // edit instead of throwing.
      Transaction t = new Transaction(doc, name);
      if (!(doc.IsReadOnly) && !(doc.IsModifiable))
      {
        t.Start();
      }
      return t;
    }

    /// <summary>
    /// commit transaction
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="t"></param>
    public static void EndModify(Document doc, Transaction t, bool rollback = false)
    {
      // Unstarted transactions from StartModify are skipped here, so every StartModify can be
      // paired with EndModify whether or not it started.
      if (t.HasStarted())
      {
        if (rollback)
        {
          t.RollBack();
        }
        else
        {
          t.Commit();
        }
      }
    }

    /// <summary>
    /// get active 3d or planview
    /// </summary>
    /// <param name="doc">active document</param>
    /// <returns>view</returns>
    public static View GetActiveView(Document doc, bool any = false)
    {
      View v = null;
      View avw = doc.ActiveView;
      // Returns null for views that are neither 3D nor plan, unless any is true.
      if ((avw is View3D) || (avw is ViewPlan) || any)
      { v = avw; }
      return v;
    }

    public static View GetActiveGraphicalView(UIDocument uidoc, bool any = false)
    {
      View v = null;
      // Same rule as GetActiveView, but for the active graphical view of the UI document.
      View avw = uidoc.ActiveGraphicalView;
      if ((avw is View3D) || (avw is ViewPlan) || any)
      { v = avw; }
      return v;
    }

    /// <summary>
    /// Get list of elements of specified type
    /// </summary>
    /// <param name="doc">document</param>
    /// <param name="elType">element type</param>
    /// <returns>list of elements</returns>
    public static List<Element> GetLocalElements(Document doc, Type elType)
    {
      List<Element> elems = new List<Element>();
      FilteredElementCollector fec = new FilteredElementCollector(doc).OfClass(elType);
      elems.AddRange(fec.ToElements());
      return elems;
    }

    /// <summary>
    /// Get list of elements of specified type from all docs
    /// </summary>
    /// <param name="uiApp">document</param>
    /// <param name="elType">element type</param>
    /// <returns>list of elements</returns>
    public static List<Element> GetAllElements(UIApplication uiApp, Type elType)
    {
      List<Element> allElems = new List<Element>();
      Application app = uiApp.Application;

      // Documents holds every open and loaded linked document. The result mixes elements from all
      // of them, and their ids can repeat across documents.
      foreach (Document d in app.Documents)
      {
        FilteredElementCollector fec = new FilteredElementCollector(d).OfClass(elType).WhereElementIsNotElementType();
        allElems.AddRange(fec.ToElements());
      }
      return allElems;
    }

    /// <summary>
    /// Get list of elements of specified category from all docs
    /// </summary>
    /// <param name="uiApp">uiApp</param>
    /// <param name="elCat">ElementType</param>
    /// <returns>List of Elements</returns>
    public static List<Element> GetAllElements(UIApplication uiApp, BuiltInCategory elCat)
    {
      List<Element> allElems = new List<Element>();
      Application app = uiApp.Application;

      foreach (Document d in app.Documents)
      {
        FilteredElementCollector fec = new FilteredElementCollector(d).OfCategory(elCat).WhereElementIsNotElementType();
        allElems.AddRange(fec.ToElements());
      }

      return allElems;
    }

    /// <summary>
    /// Get list of elements based on Element filter from all docs
    /// </summary>
    /// <param name="uiApp">uiApp</param>
    /// <param name="elFilt">element filter</param>
    /// <returns>List of Elements</returns>
    public static List<Element> GetAllElements(UIApplication uiApp, ElementFilter elFilt)
    {
      List<Element> allElems = new List<Element>();
      Application app = uiApp.Application;

      foreach (Document d in app.Documents)
      {
        // No element-type exclusion is applied here, so types are returned when the filter lets
        // them through.
        FilteredElementCollector fec = new FilteredElementCollector(d).WherePasses(elFilt);
        allElems.AddRange(fec.ToElements());
      }

      return allElems;
    }

    /// <summary>
    /// Get list of elementids of specified category from all docs
    /// </summary>
    /// <param name="uiApp">uiApp</param>
    /// <param name="elCat">ElementType</param>
    /// <returns>List of Elementids</returns>
    public static List<ElementId> GetAllElementIds(UIApplication uiApp, BuiltInCategory elCat)
    {
      List<ElementId> allElems = new List<ElementId>();
      Application app = uiApp.Application;

      foreach (Document d in app.Documents)
      {
        FilteredElementCollector fec = new FilteredElementCollector(d).OfCategory(elCat).WhereElementIsNotElementType();
        allElems.AddRange(fec.ToElementIds());
      }

      return allElems;
    }

    /// <summary>
    /// Get list of elementids based on Element filter from all docs
    /// </summary>
    /// <param name="uiApp">uiApp</param>
    /// <param name="elFilt">element filter</param>
    /// <returns>List of Elementids</returns>
    public static List<ElementId> GetAllElementIds(UIApplication uiApp, ElementFilter elFilt)
    {
      List<ElementId> allElems = new List<ElementId>();
      Application app = uiApp.Application;

      foreach (Document d in app.Documents)
      {
        // Types are kept as well unless elFilt excludes them. The ids alone do not tell which
        // document each came from.
        FilteredElementCollector fec = new FilteredElementCollector(d).WherePasses(elFilt);
        allElems.AddRange(fec.ToElementIds());
      }

      return allElems;
    }

    /// <summary>
    /// Get list of elementids based on ElementMulticategoryFilter from all docs
    /// </summary>
    /// <param name="uiApp">uiApp</param>
    /// <param name="catFilter">category filter</param>
    /// <param name="elFilt">optional element filter</param>
    /// <returns>List of Elementids</returns>
    public static List<ElementId> GetAllElementIds(UIApplication uiApp, ElementMulticategoryFilter catFilter, ElementFilter elFilt = null)
    {
      List<ElementId> allElems = new List<ElementId>();
      Application app = uiApp.Application;

      foreach (Document d in app.Documents)
      {
        // Category filter first, then the optional filter narrows the same collector.
        FilteredElementCollector fec = new FilteredElementCollector(d).WherePasses(catFilter).WhereElementIsNotElementType();
        if (elFilt != null)
        {
          allElems.AddRange(fec.WherePasses(elFilt).ToElementIds().ToList<ElementId>());
        }
        else
        {
          allElems.AddRange(fec.ToElementIds());
        }
      }

      return allElems;
    }

    /// <summary>
    /// Gets a element from the active doc or it's links
    /// </summary>
    /// <param name="uiApp"></param>
    /// <param name="elId"></param>
    /// <returns></returns>
    public static Element GetTheElement(UIApplication uiApp, ElementId elId)
    {
      UIDocument uiDoc = uiApp.ActiveUIDocument;
      Application app = uiApp.Application;
      Element e = null;

      FilteredElementCollector fecLinks = new FilteredElementCollector(uiDoc.Document).OfCategory(BuiltInCategory.OST_RvtLinks);

      // Linked documents are searched only when the active one does not hold the id. Ids are only
      // unique within one document, so the active document's element wins over the same id in a link.
      foreach (Document d in app.Documents)
      {
        if (d.IsLinked && uiDoc.Document.GetElement(elId) == null)
        {
          e = d.GetElement(elId);
          if (e != null)
          {
            return e;
          }
        }
      }

      if (e == null)
      {
        // Reached only when no linked document holds the id. Returns null if the active document
        // does not hold it either.
        e = uiDoc.Document.GetElement(elId);
      }

      return e;
    }

    /// <summary>
    /// Gets a element from the active doc or it's links
    /// </summary>
    /// <param name="uiApp"></param>
    /// <param name="elId"></param>
    /// <returns></returns>
    public static Element GetTheElement(UIApplication uiApp, ElementId elId, Type elType)
    {
      UIDocument uiDoc = uiApp.ActiveUIDocument;
      Application app = uiApp.Application;
      // As in the overload above, the active document is checked first.
      Element e = uiDoc.Document.GetElement(elId);

      // The exact runtime type must match, so a subclass of elType does not count.
      if (e != null && e.GetType() == elType)
      { return e; }
      else
      {
        FilteredElementCollector fecLinks = new FilteredElementCollector(uiDoc.Document).OfCategory(BuiltInCategory.OST_RvtLinks);

        foreach (Document d in app.Documents)
        {
          if (d.IsLinked)
          {
            e = d.GetElement(elId);
            if (e != null)
            {
              if (e.GetType() == elType) { return e; }
            }
          }
        }
      }

      // No document holds an element of the exact type for this id.
      return null;
    }

    /// <summary>
    /// Geometry Options
    /// </summary>
    /// <param name="includeNonVis"></param>
    /// <returns></returns>
    public static Autodesk.Revit.DB.Options GetGeomOptions(bool includeNonVis = false)
    {
      // ComputeReferences is set so the geometry carries references that can be used for
      // dimensions or picking. Fine detail gives the fullest geometry.
      Autodesk.Revit.DB.Options op = new Autodesk.Revit.DB.Options()
      {
        ComputeReferences = true,
        DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine,
        IncludeNonVisibleObjects = includeNonVis
      };

      return op;
    }

    /// <summary>
    /// Get project and survey points
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="projctPoint"></param>
    /// <param name="projctAngle"></param>
    /// <param name="surveyPoint"></param>
    /// <param name="surveyAngle"></param>
    public static void GetBasePoints(Document doc, out XYZ projctPoint, out double projctAngle, out XYZ surveyPoint, out double surveyAngle)
    {
      // Zero points and angles are returned when the document has no base point of that kind.
      projctPoint = new XYZ(0d, 0d, 0d);
      surveyPoint = new XYZ(0d, 0d, 0d);
      projctAngle = 0d;
      surveyAngle = 0d;
      bool surveyFound = false;

      foreach (Element e in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectBasePoint).ToElements())
      {
        BasePoint bp = e as BasePoint;
        if (bp != null)
        {
          // The shared base point is the survey point. The other one is the project base point.
          if (bp.IsShared)
          {
            double sptX = bp.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
            double sptY = bp.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
            double sptZ = bp.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();
            double angle = bp.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM).AsDouble();

            surveyAngle = angle;
            surveyPoint = new XYZ(sptX, sptY, sptZ);
            surveyFound = true;
          }
          else
          {
            double pptX = bp.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
            double pptY = bp.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
            double pptZ = bp.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();
            double angle = bp.get_Parameter(BuiltInParameter.BASEPOINT_ANGLETON_PARAM).AsDouble();

            projctAngle = angle;
            projctPoint = new XYZ(pptX, pptY, pptZ);

            // Both points are found once the survey point has been read too.
            if (surveyFound)
            {
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// returns the value of the ElementId parameter
    /// </summary>
    /// <param name="el">element</param>
    /// <param name="p">paramter BuiltIn</param>
    /// <returns>IdElement</returns>
    public static ElementId GetParameterAsId(Element el, BuiltInParameter p)
    {
      // InvalidElementId is returned when the element is null or lacks the parameter.
      ElementId id_val = ElementId.InvalidElementId;
      if (el != null)
      {
        Parameter param = el.get_Parameter(p);
        if (param != null) { id_val = param.AsElementId(); }
      }
      return id_val;
    }

    /// <summary>
    /// returns the element's name of its name parameter
    /// </summary>
    /// <param name="el">element</param>
    /// <param name="p">paramter BuiltIn</param>
    /// <returns>name as string</returns>
    public static string GetParameterName(Element el, BuiltInParameter p)
    {
      // An empty string is returned when the element is null or lacks the parameter.
      string id_name = "";
      if (el != null)
      {
        Parameter param = el.get_Parameter(p);
        if (param != null)
        {
          ElementId id_val = param.AsElementId();
          // An invalid or empty id holds no element, so the name stays empty.
          id_name = el.Document.GetElement(id_val)?.Name ?? "";
        }
      }
      return id_name;
    }

  }
  /// <summary>
  /// Failure preprocessor for a transaction: deletes warnings so they do not interrupt the edit,
  /// and rolls back on anything stronger.
  /// </summary>
  public class WarningSwallower : IFailuresPreprocessor
  {
    public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
    {
      IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();

      foreach (FailureMessageAccessor f in failures)
      {
        FailureDefinitionId id = f.GetFailureDefinitionId();
        // The severity comes from the accessor as a whole, not from the single message f.
        if (failuresAccessor.GetSeverity() == FailureSeverity.Warning)
        {
          failuresAccessor.DeleteWarning(f);
        }
        else
        {
          // The first failure that is not a warning stops the loop and rolls back the whole
          // transaction.
          return FailureProcessingResult.ProceedWithRollBack;
        }
      }
      // Continue is returned only when every message was a warning and was deleted.
      return FailureProcessingResult.Continue;
    }
  }

}
