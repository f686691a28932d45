using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

/// <summary>
/// Drags a reference of a block definition under the cursor and gives back the picked point.
/// The reference is only shown while dragging; the caller inserts its own reference there.
/// </summary>
public class MyBlockJig : EntityJig
{
    private Point3d _position;

    public MyBlockJig() : base(new BlockReference(Point3d.Origin, ObjectId.Null))
    {
    }

    public PromptResult DragMe(ObjectId blockDefinitionId, out Point3d position)
    {
        ((BlockReference)Entity).BlockTableRecord = blockDefinitionId;
        PromptResult result = Application.DocumentManager.MdiActiveDocument.Editor.Drag(this);
        position = _position;
        return result;
    }

    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
        PromptPointResult res = prompts.AcquirePoint(new JigPromptPointOptions("\nInsertion point:"));
        if (res.Status != PromptStatus.OK)
            return SamplerStatus.Cancel;
        _position = res.Value;
        return SamplerStatus.OK;
    }

    protected override bool Update()
    {
        ((BlockReference)Entity).Position = _position;
        return true;
    }
}
