using System;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace DrawRack
{
	// This is the frontal view of the rack
	// If inches are given, the depth attribute is written with an inch mark

	// All lines, text, and attributes are added to the block reference
	//    when it is inserted.
	//
	// This is MY preference, so that all of the points are on 0,0

	// This Draws the Rack on the perspective side,  front view
	internal class RackFront
	{
		// The view this block shows: FRONT here, SIDE or REAR in RackSide and RackRear.
		private string _view;

		public RackFront(double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack,
			bool? inches, string tempInches) : this(NumberOfUnits, NameOfRack, UnitSize, RackWidth, DepthOfRack, inches, tempInches, "FRONT")
		{
		}

		protected RackFront(double NumberOfUnits, string NameOfRack, double UnitSize, double RackWidth, double DepthOfRack,
			bool? inches, string tempInches, string view)
		{
			_view = view;
			// Writing to the drawing database from this code needs the document lock; it is
			// released when this block ends.
			using (Application.DocumentManager.MdiActiveDocument.LockDocument())
			{
				// Now get the rack numbers
				double RackHeight = NumberOfUnits*UnitSize;

				// set up a name for the Rackblock
				string sBlock = NameOfRack + "_1";

				Document doc = Application.DocumentManager.MdiActiveDocument;
				if (doc == null) return;
				Database db = doc.Database;
				Editor ed = doc.Editor;

				// Create our new block in the block table ..
				using (Transaction acTrans = db.TransactionManager.StartTransaction())
				{
					BlockTable acBlkTbl;
					acBlkTbl = (BlockTable) acTrans.GetObject(db.BlockTableId, OpenMode.ForRead);

					// this creates a uniue block name, given the name of the cabinet
					string usethis = "";

					// keep looping until the name has not been used before
					do
					{
						// make sure no special characters first
						sBlock = NamesAndSymbols.RemoveSpecialCharacters(sBlock);
						// This throws if the cleaned name is still not a valid symbol name.
						SymbolUtilityServices.ValidateSymbolName(sBlock, false);
						if (acBlkTbl.Has(sBlock))
						{
							string[] lastword = sBlock.Split('_');
							// The part after the last '_' must parse as an integer, or
							// Convert.ToInt32 throws. For example, if "Rack_1" is taken, the next
							// try is "Rack_2", and so on until a free name is found. The new name
							// keeps everything before the last '_'.
							int counter = Convert.ToInt32(lastword[lastword.GetUpperBound(0)]);
							counter += 1;
							sBlock = sBlock.Substring(0, sBlock.LastIndexOf('_')) + "_" + counter;
							usethis = sBlock;
						}
						else
						{
							usethis = sBlock;
						}
					} while (acBlkTbl.Has(sBlock));

					// sBlock is the new block plus the added number

					// create a block table record and give it a name
					BlockTableRecord acBlkTblRec = new BlockTableRecord();
					// usethis holds the last name checked, which the loop ended on because it is
					// unused.
					acBlkTblRec.Name = usethis;

					// Upgrade the Block table for write, so new stuff like
					// Lines can be added to it
					acBlkTbl.UpgradeOpen();
					Bricscad.ApplicationServices.Application.UpdateScreen();

					// Add the new block to the block table
					ObjectId idBTR = acBlkTbl.Add(acBlkTblRec);
					// The transaction takes ownership of the new record, so it is written on
					// commit.
					acTrans.AddNewlyCreatedDBObject(acBlkTblRec, true);

					// Add our Lines, text and attributes to the block
					// *** ALL LENGTHS ARE MM OR INCHES WHICH IS WHATEVER IS ACTIVE AT THE
					// *** TIME THIS GETS RUN.
					DBObjectCollection ObjCollection = new DBObjectCollection();

					// Create  RACK Parameters
					FrontRack(NameOfRack, RackHeight, RackWidth, ObjCollection);
					Lines_Square_Ins(ObjCollection, NumberOfUnits, RackWidth);
					Numbers(ObjCollection, NumberOfUnits, RackWidth);

					// Add all of the entities in ObjCollection to the Block
					foreach (Entity ent in ObjCollection)
					{
						acBlkTblRec.AppendEntity(ent);
						acBlkTblRec.Explodable = true;
						acTrans.AddNewlyCreatedDBObject(ent, true);
					}

					// JIG IT in place
					MyBlockJig myjig = new MyBlockJig();
					Point3d position;
					// The block definition is already in the table. The commit below runs whatever
					// the jig returns, so on ESC the definition stays without a reference.
					PromptResult prResult = myjig.DragMe(acBlkTblRec.ObjectId, out position);

					// If the user does not hit ESC, process the block
					if (prResult.Status == PromptStatus.OK)
					{
						// Add a Block reference to the block into model space
						BlockTableRecord blockSpace =
							(BlockTableRecord) acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
								OpenMode.ForWrite);

						// Insert where the jig was says to
						BlockReference acBlkRef = new BlockReference(position, idBTR);
						blockSpace.AppendEntity(acBlkRef);
						acBlkRef.BlockUnit = UnitsValue.Millimeters;
						acTrans.AddNewlyCreatedDBObject(acBlkRef, true);

						// It's a block.  Add Attributes

						// NAME OF RACK
						AttributeDefinition ad1 = new AttributeDefinition();
						// The name sits 3 above the top edge, which is at y = 0.
						AttributeAdd ada1 = new AttributeAdd(ad1, 3.5, "RACKNAME", NameOfRack, "RackName",
							new Point3d(0, 3, 0), false, acBlkTblRec, acTrans, acBlkRef);

						// RACK VIEW
						AttributeDefinition ad2 = new AttributeDefinition();
						AttributeAdd ada2 = new AttributeAdd(ad2, 2, "RACKVIEW", _view, "RackProperties",
							new Point3d(0, -RackHeight - 2, 0), true, acBlkTblRec, acTrans, acBlkRef);

						// SIZE
						AttributeDefinition ad3 = new AttributeDefinition();
						AttributeAdd ada3 = new AttributeAdd(ad3, 2, "SIZE", NumberOfUnits.ToString(), "RackProperties",
							new Point3d(0, -RackHeight - 2, 0), true, acBlkTblRec, acTrans, acBlkRef);

						// DEPTH
						AttributeDefinition ad4 = new AttributeDefinition();
						// A null value is treated as not inches.
						if (inches == true)
						{
							AttributeAdd ada4 = new AttributeAdd(ad4, 2, "DEPTH", tempInches + "\"", "RackProperties",
								new Point3d(0, -RackHeight - 2, 0), true, acBlkTblRec, acTrans, acBlkRef);
						}
						else
						{
							AttributeAdd ada4 = new AttributeAdd(ad4, 2, "DEPTH", tempInches, "RackProperties",
								new Point3d(0, -RackHeight - 2, 0), true, acBlkTblRec, acTrans, acBlkRef);
						}
					}

					// comit the transaction
					acTrans.Commit();
				} // ends the transaction
			} // ends the document locking
		} // Ends the RackFront method

		// This rectangular frame is the front rack border
		private DBObjectCollection FrontRack(string NameOfRack, double RackHeight,
			double RackWidth, DBObjectCollection ents)
		{
			Point3d[] points = new Point3d[4];
			// The rectangle is centred on x = 0 with its top edge on y = 0, so the insertion point
			// is the top centre.
			points[0] = new Point3d(-RackWidth/2, -RackHeight, 0);
			points[1] = new Point3d(RackWidth/2, -RackHeight, 0);
			points[2] = new Point3d(RackWidth/2, 0, 0);
			points[3] = new Point3d(-RackWidth/2, 0, 0);
			int max = points.GetUpperBound(0);
			for (int idx = 0; idx <= max; idx++)
			{
				// The last corner joins back to the first to close the rectangle.
				int jdx = idx == max ? 0 : (idx + 1);
				Line acLine;
				acLine = new Line(points[idx], points[jdx]);
				acLine.LineWeight = LineWeight.LineWeight030;
				acLine.Layer = "RackBorder";
				ents.Add(acLine);
			}

			// Add the text below the block
			MText mtext = new MText();
			mtext.Location = new Point3d(-5, -RackHeight - 1, 0);
			mtext.TextHeight = 1.8;
			mtext.Layer = "RackProperties";
			mtext.Contents = _view + " VIEW";
			ents.Add(mtext);

			return ents;
		}

		// This is the square lines folded over (left) side of the rack
		private DBObjectCollection Lines_Square_Ins(DBObjectCollection ents, double NumberOfUnits, double RackWidth)
		{
			// This makes NumberOfUnits + 1 ticks, one on every unit boundary. The cast drops any
			// fractional unit.
			for (int ctr = (int) NumberOfUnits; ctr >= 0; ctr--)
			{
				Point3d[] points = new Point3d[2];
				// The ticks use a fixed 4.4 spacing, not UnitSize, and stick 2 out to the left of
				// the border. For example, 42 units put the lowest tick at y = -184.8.
				points[0] = new Point3d(-RackWidth/2, -ctr*4.4, 0);
				points[1] = new Point3d(-RackWidth/2 - 2, -ctr*4.4, 0);
				Line acLine;
				acLine = new Line(points[0], points[1]);
				acLine.Layer = "RackLines";
				ents.Add(acLine);
			}

			return ents;
		}

		// This adds the numbers to the rack closest to the left square lines
		private DBObjectCollection Numbers(DBObjectCollection ents, double NumberOfUnits, double RackWidth)
		{
			for (int ctr = 0; ctr < (int) NumberOfUnits; ctr++)
			{
				AttributeDefinition acAttDef1;
				acAttDef1 = new AttributeDefinition();
				acAttDef1.Tag = "Units";
				acAttDef1.Layer = "RackUnits";
				// Numbering runs top down, so ctr 0 shows NumberOfUnits, e.g. 42, and the bottom
				// unit shows 1.
				acAttDef1.TextString = (NumberOfUnits - ctr).ToString();
				acAttDef1.Height = 2;
				// Each number is right-aligned on the outer end of its tick, 3.2 below it, so it
				// sits inside its own unit.
				Point3d pt1 = new Point3d(-RackWidth/2 - 2, -ctr*4.4 - 3.2, 0);
				acAttDef1.HorizontalMode = TextHorizontalMode.TextRight;
				acAttDef1.AlignmentPoint = pt1;
				// Constant makes the number a fixed part of the block, so it is not prompted for
				// on insert.
				acAttDef1.Constant = true;
				acAttDef1.Verifiable = true;

				ents.Add(acAttDef1);
			}

			return ents;
		}

	} // Ends the class
} // ends the namespace
