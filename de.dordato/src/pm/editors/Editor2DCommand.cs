namespace de.dordato.pm.editors
{
	/// <summary>
	/// Commands of Editor2D.ProcessCommand, sent by the ToolBox: add a figure, add or remove a
	/// point, move the selected grabber, remove or close figures, leave the editor, and build
	/// the GraphicsPathString from the figures.
	/// </summary>
	public enum Editor2DCommand
	{
		enAddCurve,
		enAddLine,
		enAddArc,
		enAddClosedCurve,
		enAddEllipse,
		enAddCircle,
		enAddPolygon,
		enAddPoint,
		enRemovePoint,
		enMoveGrabberLeft,
		enMoveGraberRight,
		enMoveGrabberUp,
		enMoveGrabberDown,
		enRemoveFigure,
		enCloseAllFigures,
		enCloseFigure,
		enExitEditor2D,
		enGenerateGraphicsPathString
	}
}
