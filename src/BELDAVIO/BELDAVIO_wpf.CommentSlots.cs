/*
 * Builds the drawing objects for a cable label and keeps the window's comment-slot choices
 * consistent. CreateChamferedRectangle draws a leader line and a pointed tag outline into model
 * space. It places the label text and attaches the cable number to the polyline as XData. The
 * radio-button handlers let slots 0, 1 and 2 each pick one of Sysname, Power, Location or IP, and
 * they keep a field chosen in an earlier slot unavailable in later ones. The checkbox handlers dim
 * a slot's text box and persist a per-slot "0"/"1" flag in the application settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.GraphicsSystem;
using Teigha.Runtime;

namespace BELDAVIO
{
    public partial class BELDAVIO_wpf : Window
    {
        //metoda kreiranja stilizovanog prsetokutnika(ChamferedRectangle) sa dobivenim kordinatama za tacke I tekst
        public void CreateChamferedRectangle(Point3d closestPoint, Transaction tr, Database db, string direction, string side, string cableNumber, ConnectorInfo ciIn, ConnectorInfo ciOut, String text)
        {
            // Draws an eight-vertex polyline inside the caller's transaction: a 25-unit leader
            // from closestPoint to arrowEnd, then a pointed tag whose body length comes from the
            // text. It then adds the label text, appends the polyline to model space and tags it
            // with the cable number.
            double textLength;//duzina stringa
            // chamferValue1 is the horizontal run of each slanted edge and chamferValue2 is half
            // the tag height, so the tag is 3.2 units tall with its point on the leader's axis.
            double chamferValue1 = 1.6;//velicina ivice segmenta
            double chamferValue2 = 1.6;//velicina ivice segmenta

            // The block table only needs reading to find the model-space id, but the model-space
            // record must be open for write because AppendEntity adds to it.
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace],
                OpenMode.ForWrite) as BlockTableRecord;

            var targetAboveGround = "0.6";

            // The comparison is exact and case-sensitive, so any other value, including null,
            // draws the tag to the left.
            if (side == "OUT")
            {
                // Example: closestPoint (100,50) gives arrowEnd (125,50), so the tag starts 25
                // units to the right at the same height.
                Point3d arrowEnd = new Point3d(closestPoint.X + 25, closestPoint.Y, 0);
                Point3d rectangleEnd = new Point3d(closestPoint.X + 10, closestPoint.Y, 0);

                // Create a polyline for the chamfered rectangle
                using (Polyline chamferedRectangle = new Polyline())
                {

                    // The tag body spans textLength along X. Example: textLength 20 with arrowEnd
                    // (125,50) puts the far tip at 125+20+1.6 = 146.6.
                    textLength = GetStringLength(text);

                    // Vertex 0 is the landing point the leader starts from. Vertex 1 ends the
                    // straight leader segment.
                    chamferedRectangle.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0); //tacka postavljanja
                                                                                                                 
                    chamferedRectangle.AddVertexAt(1, new Point2d(arrowEnd.X, arrowEnd.Y), 0, 0, 0); //tacka usmjerenosti
                                                                                                        
                    // Example continued: this corner is (126.6,48.4), 1.6 right of and below
                    // arrowEnd, which forms the first slanted edge.
                    chamferedRectangle.AddVertexAt(2, new Point2d(arrowEnd.X + chamferValue1, arrowEnd.Y - chamferValue2), 0, 0, 0); //donji lijevi ugao
                                                                                                                                 
                    chamferedRectangle.AddVertexAt(3, new Point2d(arrowEnd.X + textLength, arrowEnd.Y - chamferValue2), 0, 0, 0); //donji desni ugao
                                                                                                                                      
                    // The far tip sits on the leader's Y, so the right end is a point rather than
                    // a flat edge. Example: (146.6,50).
                    chamferedRectangle.AddVertexAt(4, new Point2d(arrowEnd.X + textLength + chamferValue1, arrowEnd.Y), 0, 0, 0); //desna tacka
                                                                                                                                     
                    chamferedRectangle.AddVertexAt(5, new Point2d(arrowEnd.X + textLength, arrowEnd.Y + chamferValue2), 0, 0, 0); //gornji desni ugao
                                                                                                                                  
                    chamferedRectangle.AddVertexAt(6, new Point2d(arrowEnd.X + chamferValue1, arrowEnd.Y + chamferValue2), 0, 0, 0); //gornji lijevi ugao
                                                                                                                                 
                    // Vertex 7 repeats vertex 1, so the outline returns to where the leader met it
                    // and the leader plus tag are drawn as one continuous polyline.
                    chamferedRectangle.AddVertexAt(7, new Point2d(arrowEnd.X, arrowEnd.Y), 0, 0, 0); //tacka usmjerenosti/zatvaranje-Landing

                    // On this side the text is anchored at arrowEnd, the left end of the tag body.
                    // The false flag is what differs from the left-hand branch.
                    CreateMText(arrowEnd, tr, db, text, false, cableNumber);

                    // The entity must be appended before AddNewlyCreatedDBObject so the
                    // transaction registers an object that already belongs to the database.
                    btr.AppendEntity(chamferedRectangle);
                    tr.AddNewlyCreatedDBObject(chamferedRectangle, true);


                    //dodavanje XData u polilinije
                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    // ObjectId is only assigned once the polyline is in the database, so the XData
                    // carrying cableNumber can only be attached after the two lines above.
                    xData.AttachXDataToSelectionSetObjects(cableNumber, chamferedRectangle.ObjectId);


                }
            }
            else
            {
                // Mirror of the OUT branch. Example: closestPoint (100,50) gives arrowEnd (75,50),
                // so the tag grows toward negative X.
                Point3d arrowEnd = new Point3d(closestPoint.X - 25, closestPoint.Y, 0);
                Point3d rectangleEnd = new Point3d(closestPoint.X - 10, closestPoint.Y, 0);

                // Create a polyline for the chamfered rectangle
                using (Polyline chamferedRectangle = new Polyline())
                {

                    textLength = GetStringLength(text);

                    chamferedRectangle.AddVertexAt(0, new Point2d(closestPoint.X, closestPoint.Y), 0, 0, 0); //Landing-tacka postavljanja
                                                                                                             // Add vertices for the polyline
                    chamferedRectangle.AddVertexAt(1, new Point2d(arrowEnd.X, arrowEnd.Y), 0, 0, 0); //tacka usmjerenosti
                    // Every X offset is subtracted here, so the chamfered corners sit 1.6 left of
                    // arrowEnd and the tip lands at arrowEnd.X - textLength - 1.6.
                    chamferedRectangle.AddVertexAt(2,
                        new Point2d(arrowEnd.X - chamferValue1, arrowEnd.Y - chamferValue2), 0, 0, 0); //donji desni ugao
                    chamferedRectangle.AddVertexAt(3, new Point2d(arrowEnd.X - textLength, arrowEnd.Y - chamferValue2), 0,
                        0, 0); //donji lijevi ugao
                    chamferedRectangle.AddVertexAt(4,
                        new Point2d(arrowEnd.X - textLength - chamferValue1, arrowEnd.Y), 0, 0, 0); //lijeva tacka
                    chamferedRectangle.AddVertexAt(5,
                        new Point2d(arrowEnd.X - textLength, arrowEnd.Y + chamferValue2), 0, 0, 0); //gornji lijevi ugao
                    chamferedRectangle.AddVertexAt(6,
                        new Point2d(arrowEnd.X - chamferValue1, arrowEnd.Y + chamferValue2), 0, 0, 0); //gornji desni ugao
                    chamferedRectangle.AddVertexAt(7, new Point2d(arrowEnd.X, arrowEnd.Y), 0, 0, 0); //tacka usmjerenosti/zatvaranje-Landing

                    // The text anchor moves to the body's far-left end, arrowEnd.X - textLength.
                    // Example: 75-20 gives 55. With the true flag, the text begins at the left end
                    // just as it does on the OUT side.
                    CreateMText(new Point3d(arrowEnd.X - textLength, arrowEnd.Y, 0), tr, db, text, true, cableNumber);

                    btr.AppendEntity(chamferedRectangle);
                    tr.AddNewlyCreatedDBObject(chamferedRectangle, true);


                    //dodavanje XData u polilinije
                    ZenraRia.xDataClass xData = new ZenraRia.xDataClass();
                    // Same ordering constraint as in the OUT branch: XData needs the ObjectId
                    // produced by AppendEntity.
                    xData.AttachXDataToSelectionSetObjects(cableNumber, chamferedRectangle.ObjectId);

                }

            }

            

        }

        
        /// <summary>
        /// Slots 0, 1 and 2 each pick one distinct field. Choosing in slot 0 disables that field in
        /// slot 1, moves slot 1 to the first free field in the order Sysname, Power, Location, IP,
        /// and then leaves slot 2 with only the two fields neither slot uses.
        /// </summary>
        private void RB_Comm0_Sysname_click(object sender, RoutedEventArgs e)
        {
            RB_Comm1_Sysname.IsEnabled = false;
            RB_Comm1_Power.IsEnabled = true;
            RB_Comm1_Location.IsEnabled = true;
            RB_Comm1_IP.IsEnabled = true;

            // Sysname is taken by slot 0, so Power is slot 1's first free field.
            RB_Comm1_Power.IsChecked = true;

            //Promjena statusa drugog i trecag komentara
            RB_Comm2_Sysname.IsEnabled = false;
            RB_Comm2_Power.IsEnabled = false;
            RB_Comm2_Location.IsEnabled = true;
            RB_Comm2_IP.IsEnabled = true;

            // Slot 2 loses Sysname (slot 0) and Power (slot 1's new choice), leaving Location and
            // IP. It takes Location, the first of them.
            RB_Comm2_Location.IsChecked = true;

            // Runs only after both later slots have been updated, so it sees the final set of
            // choices.
            OrderOfComments();
        }

        /// <summary>
        /// Slot 1 falls back to Sysname. That leaves slot 2 the same pair as the Sysname case,
        /// Location and IP, defaulting to Location.
        /// </summary>
        private void RB_Comm0_Power_click(object sender, RoutedEventArgs e)
        {
            RB_Comm1_Sysname.IsEnabled = true;
            RB_Comm1_Power.IsEnabled = false;
            RB_Comm1_Location.IsEnabled = true;
            RB_Comm1_IP.IsEnabled = true;

            RB_Comm1_Sysname.IsChecked = true;

            //Promjena statusa drugog i trecag komentara
            RB_Comm2_Sysname.IsEnabled = false;
            RB_Comm2_Power.IsEnabled = false;
            RB_Comm2_Location.IsEnabled = true;
            RB_Comm2_IP.IsEnabled = true;

            RB_Comm2_Location.IsChecked = true;

            OrderOfComments();
        }

        /// <summary>
        /// Slot 1 takes Sysname, so slot 2 excludes Sysname and Location and defaults to Power.
        /// </summary>
        private void RB_Comm0_Location_click(object sender, RoutedEventArgs e)
        {
            RB_Comm1_Sysname.IsEnabled = true;
            RB_Comm1_Power.IsEnabled = true;
            RB_Comm1_Location.IsEnabled = false;
            RB_Comm1_IP.IsEnabled = true;

            RB_Comm1_Sysname.IsChecked = true;

            //Promjena statusa drugog i trecag komentara
            RB_Comm2_Sysname.IsEnabled = false;
            RB_Comm2_Power.IsEnabled = true;
            RB_Comm2_Location.IsEnabled = false;
            RB_Comm2_IP.IsEnabled = true;

            RB_Comm2_Power.IsChecked = true;

            OrderOfComments();
        }

        /// <summary>
        /// Slot 1 takes Sysname, so slot 2 excludes Sysname and IP and defaults to Power.
        /// </summary>
        private void RB_Comm0_IP_click(object sender, RoutedEventArgs e)
        {
            RB_Comm1_Sysname.IsEnabled = true;
            RB_Comm1_Power.IsEnabled = true;
            RB_Comm1_Location.IsEnabled = true;
            RB_Comm1_IP.IsEnabled = false;

            RB_Comm1_Sysname.IsChecked = true;

            //Promjena statusa drugog i trecag komentara
            RB_Comm2_Sysname.IsEnabled = false;
            RB_Comm2_Power.IsEnabled = true;
            RB_Comm2_Location.IsEnabled = true;
            RB_Comm2_IP.IsEnabled = false;

            RB_Comm2_Power.IsChecked= true;

            OrderOfComments();
        }

        private void ChB_Comm0_Hidden_click(object sender, RoutedEventArgs e)
        {
            string m = ixsato.Properties.Settings.Default.GalririoBlockHidden[0];

            // A checked box dims the slot's text box to _opacity and stores "0". An unchecked box
            // restores full opacity and stores "1". Index 0 belongs to slot 0.
            if (ChB_Comm0_Hidden.IsChecked == true)
            {
                TB_COMM0.Opacity = _opacity;
                // The settings collection must already hold an entry at this index, because
                // assigning by index does not add one.
                ixsato.Properties.Settings.Default.GalririoBlockHidden[0] = "0";
            }
            else
            {
                TB_COMM0.Opacity = 1;
                ixsato.Properties.Settings.Default.GalririoBlockHidden[0] = "1";
            }

            // Save persists the user settings, so the flag survives after the window closes.
            ixsato.Properties.Settings.Default.Save();
            m = ixsato.Properties.Settings.Default.GalririoBlockHidden[0];
        }

        /// <summary>
        /// Slot 0 stays fixed here, and only slot 2 is recomputed from the pair (slot 0, Sysname).
        /// No branch handles slot 0 on Sysname, because that pair cannot both be chosen. If no slot
        /// 0 button is checked, nothing changes and OrderOfComments is not called.
        /// </summary>
        private void RB_Comm1_Sysname_click(object sender, RoutedEventArgs e)
        {
            if (RB_Comm0_Power.IsChecked == true)
            {
                // Slot 0 Power plus slot 1 Sysname leaves Location and IP, and Location comes
                // first.
                RB_Comm2_Location.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = false;
                RB_Comm2_Power.IsEnabled = false;
                RB_Comm2_Location.IsEnabled = true;
                RB_Comm2_IP.IsEnabled = true;

                OrderOfComments();
            }

            if (RB_Comm0_Location.IsChecked == true)
            {
                // Slot 0 Location plus Sysname leaves Power and IP, so Power is checked.
                RB_Comm2_Power.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = false;
                RB_Comm2_Power.IsEnabled = true;
                RB_Comm2_Location.IsEnabled = false;
                RB_Comm2_IP.IsEnabled = true;

                OrderOfComments();
            }

            if (RB_Comm0_IP.IsChecked == true)
            {
                RB_Comm2_Power.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = false;
                RB_Comm2_Power.IsEnabled = true;
                RB_Comm2_Location.IsEnabled = true;
                RB_Comm2_IP.IsEnabled = false;

                OrderOfComments();
            }

        }

        /// <summary>
        /// Slot 2 is recomputed from slot 0 and Power, and it takes the first field in the order
        /// Sysname, Power, Location, IP that neither uses.
        /// </summary>
        private void RB_Comm1_Power_click(object sender, RoutedEventArgs e)
        {
            if (RB_Comm0_Sysname.IsChecked == true)
            {
                RB_Comm2_Location.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = false;
                RB_Comm2_Power.IsEnabled = false;
                RB_Comm2_Location.IsEnabled = true;
                RB_Comm2_IP.IsEnabled = true;

                OrderOfComments();
            }

            if (RB_Comm0_Location.IsChecked == true)
            {
                // Slot 0 Location plus Power leaves Sysname and IP, so Sysname becomes available
                // and is checked.
                RB_Comm2_Sysname.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = true;
                RB_Comm2_Power.IsEnabled = false;
                RB_Comm2_Location.IsEnabled = false;
                RB_Comm2_IP.IsEnabled = true;

                OrderOfComments();
            }

            if (RB_Comm0_IP.IsChecked == true)
            {
                RB_Comm2_Sysname.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = true;
                RB_Comm2_Power.IsEnabled = false;
                RB_Comm2_Location.IsEnabled = true;
                RB_Comm2_IP.IsEnabled = false;

                OrderOfComments();
            }
        }

        /// <summary>
        /// Same scheme with Location as slot 1's choice. Only slot 0 Sysname makes Power the
        /// default, because Sysname is then taken.
        /// </summary>
        private void RB_Comm1_Location_click(object sender, RoutedEventArgs e)
        {
            if (RB_Comm0_Sysname.IsChecked == true)
            {
                RB_Comm2_Power.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = false;
                RB_Comm2_Power.IsEnabled = true;
                RB_Comm2_Location.IsEnabled = false;
                RB_Comm2_IP.IsEnabled = true;

                OrderOfComments();
            }

            if (RB_Comm0_Power.IsChecked == true)
            {
                RB_Comm2_Sysname.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = true;
                RB_Comm2_Power.IsEnabled = false;
                RB_Comm2_Location.IsEnabled = false;
                RB_Comm2_IP.IsEnabled = true;

                OrderOfComments();
            }

            // Slot 0 IP plus Location leaves Sysname and Power, and Sysname comes first.
            if (RB_Comm0_IP.IsChecked == true)
            {
                RB_Comm2_Sysname.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = true;
                RB_Comm2_Power.IsEnabled = true;
                RB_Comm2_Location.IsEnabled = false;
                RB_Comm2_IP.IsEnabled = false;

                OrderOfComments();
            }

        }

        /// <summary>
        /// Same scheme with IP as slot 1's choice. The default is Sysname unless slot 0 already
        /// holds it, in which case it is Power.
        /// </summary>
        private void RB_Comm1_IP_click(object sender, RoutedEventArgs e)
        {
            if (RB_Comm0_Sysname.IsChecked == true)
            {
                RB_Comm2_Power.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = false;
                RB_Comm2_Power.IsEnabled = true;
                RB_Comm2_Location.IsEnabled = true;
                RB_Comm2_IP.IsEnabled = false;

                OrderOfComments();
            }

            if (RB_Comm0_Power.IsChecked == true)
            {
                RB_Comm2_Sysname.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = true;
                RB_Comm2_Power.IsEnabled = false;
                RB_Comm2_Location.IsEnabled = true;
                RB_Comm2_IP.IsEnabled = false;

                OrderOfComments();
            }

            // Slot 0 Location plus IP leaves Sysname and Power.
            if (RB_Comm0_Location.IsChecked == true)
            {
                RB_Comm2_Sysname.IsChecked = true;

                RB_Comm2_Sysname.IsEnabled = true;
                RB_Comm2_Power.IsEnabled = true;
                RB_Comm2_Location.IsEnabled = false;
                RB_Comm2_IP.IsEnabled = false;

                OrderOfComments();
            }
        }

        /// <summary>
        /// Same dimming and "0"/"1" mapping as slot 0, but stored at index 1.
        /// </summary>
        private void ChB_Comm1_Hidden_click(object sender, RoutedEventArgs e)
        {
            if (ChB_Comm1_Hidden.IsChecked == true)
            {
                TB_COMM1.Opacity = _opacity;
                ixsato.Properties.Settings.Default.GalririoBlockHidden[1] = "0";
            }
            else
            {
                TB_COMM1.Opacity = 1;
                ixsato.Properties.Settings.Default.GalririoBlockHidden[1] = "1";
            }

            ixsato.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Slot 2 is the last chained slot, so its choice changes no other button and only the
        /// ordering is refreshed.
        /// </summary>
        private void RB_Comm2_Sysname_click(object sender, RoutedEventArgs e)
        {
            OrderOfComments();
        }

        private void RB_Comm2_Power_click(object sender, RoutedEventArgs e)
        {
            OrderOfComments();
        }

        private void RB_Comm2_Location_click(object sender, RoutedEventArgs e)
        {
            OrderOfComments();
        }

        private void RB_Comm2_IP_click(object sender, RoutedEventArgs e)
        {
            OrderOfComments();
        }

        /// <summary>
        /// Slot 2's visibility flag, stored at index 2.
        /// </summary>
        private void ChB_Comm2_Hidden_click(object sender, RoutedEventArgs e)
        {
            if (ChB_Comm2_Hidden.IsChecked == true)
            {
                TB_COMM2.Opacity = _opacity;
                ixsato.Properties.Settings.Default.GalririoBlockHidden[2] = "0";
            }
            else
            {
                TB_COMM2.Opacity = 1;
                ixsato.Properties.Settings.Default.GalririoBlockHidden[2] = "1";
            }

            ixsato.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Slot 3 has only this visibility flag here, stored at index 3. It has no field radio
        /// buttons in this file.
        /// </summary>
        private void ChB_Comm3_Hidden_click(object sender, RoutedEventArgs e)
        {
            if (ChB_Comm3_Hidden.IsChecked == true)
            {
                TB_COMM3.Opacity = _opacity;
                ixsato.Properties.Settings.Default.GalririoBlockHidden[3] = "0";
            }
            else
            {
                TB_COMM3.Opacity = 1;
                ixsato.Properties.Settings.Default.GalririoBlockHidden[3] = "1";
            }

            ixsato.Properties.Settings.Default.Save();
        }
    }
}
