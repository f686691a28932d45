/*
 * Finds the MTEXT cable labels in the active drawing whose XData is registered to the given
 * application and matches a panel and tag pattern. Two whole-drawing selections differ only in
 * which pair of mtlist texts they join, and in which order, for the last pattern. Their results
 * are merged without duplicates.
 */
using AcApplication = Bricscad.ApplicationServices.Application;
using Bricscad.EditorInput;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace CreatePanel
{
    public static class ChangeCableLabels
    {
        /// <summary>
        /// tagInfo needs at least two rows and two columns, and mtlist needs at least four items,
        /// or the indexing throws.
        /// </summary>
        public static List<ObjectId> GetAllCableLabels(string application, string[,] tagInfo, List<MTextData> mtlist)
        {
            Bricscad.ApplicationServices.Document doc = AcApplication.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            TypedValue[] type_values = new TypedValue[6];

            type_values.SetValue(new TypedValue(0, "MTEXT"), 0);
            type_values.SetValue(new TypedValue(1001, application), 1);
            type_values.SetValue(new TypedValue(1000, "*|Panel*"), 2);
            // The '*' wildcards let the value sit anywhere in an XData string. With tagInfo[0,1] =
            // "A" the pattern is "*A|*", so A must be followed by a bar.
            type_values.SetValue(new TypedValue(1000, "*" + tagInfo[0, 1] + "|*"), 3);
            type_values.SetValue(new TypedValue(1000, "*|" + tagInfo[1, 1] + "|*"), 4);
            type_values.SetValue(new TypedValue(1000, "*|" + mtlist[0].Text + mtlist[1].Text + "|*"), 5);

            SelectionFilter filter = new SelectionFilter(type_values);

            PromptSelectionResult selection = ed.SelectAll(filter);

            TypedValue[] type_values1 = new TypedValue[6];

            type_values1.SetValue(new TypedValue(0, "MTEXT"), 0);
            type_values1.SetValue(new TypedValue(1001, application), 1);
            type_values1.SetValue(new TypedValue(1000, "*|Panel*"), 2);
            type_values1.SetValue(new TypedValue(1000, "*" + tagInfo[0, 1] + "|*"), 3);
            type_values1.SetValue(new TypedValue(1000, "*|" + tagInfo[1, 1] + "|*"), 4);
            // Same filter as above except the last pattern joins mtlist[3] then mtlist[2]; texts
            // "3" and "2" give "*|32|*".
            type_values1.SetValue(new TypedValue(1000, "*|" + mtlist[3].Text + mtlist[2].Text + "|*"), 5);

            SelectionFilter filter1 = new SelectionFilter(type_values1);

            PromptSelectionResult selection1 = ed.SelectAll(filter1);

            List<ObjectId> cableLabels = new List<ObjectId>();
            // A non-OK status, such as when nothing matches, adds no ids.
            if (selection.Status == PromptStatus.OK)
                foreach (SelectedObject o in selection.Value)
                {
                    cableLabels.Add(o.ObjectId);
                }

            if (selection1.Status == PromptStatus.OK)
                foreach (SelectedObject o in selection1.Value)
                {
                    cableLabels.Add(o.ObjectId);
                }
            // An entity matched by both filters is kept only once.
            cableLabels = cableLabels.Distinct().ToList();
            return cableLabels;



        }

    }

}
