using UnityEngine;
using Pathfinding;

/// <summary>
/// Closed loop of waypoints; each leg is pathfound in turn and its endpoint replaces the target
/// waypoint, so points is rewritten in place.
/// </summary>
public class PatrolPath {

	// if we were a real app, this would be an object, with a vec2 point and a target point,
	// along with a 'link to next' vec2 (side or up/down side) array

	// for our dirty hack, an array of Vector3 will do

	public delegate void DoneCallback(PatrolPath path,bool success);
	DoneCallback doneCallback;

	public Vector3[] points;
	int currentPoint;
	int targetPoint;

	public int idealLength;
	public int actualLength;

	public PatrolPath(Vector3[] pathPoints,DoneCallback callback,bool instantSuccess=false) {
		points = pathPoints;
		doneCallback = callback;
		actualLength = 0;
		currentPoint =0;
		targetPoint = 1;
		idealLength = 0;

		// calculate total path length

		for (int i=0; i<pathPoints.Length; i++) {
			// Manhattan length of one leg in x and y only, wrapping from the last point back to
			// the first; e.g. (0,0) to (3.6,-2) adds 4+2=6.
			int d = Mathf.RoundToInt(Mathf.Abs(points[(i+1)%pathPoints.Length].x-points[i].x)) + Mathf.RoundToInt(Mathf.Abs(points[(i+1)%pathPoints.Length].y-points[i].y));
			idealLength += d;
		}

		// Fires the callback synchronously before any path request, so callers must be ready for
		// it inside the constructor.
		if (instantSuccess) { callback (this, true); return; }

		// Needs at least two points; points[1] is read here.
		ABPath p = ABPath.Construct (points [currentPoint], points [targetPoint],SegmentPathReady);
		AstarPath.StartPath(p);

	}

	void SegmentPathReady(Path p) {

		// A* may fail if the targetPoint and currentPoint are on separate islands and
		// the path is INITIATED from the target point rather than the current point.

		if (p.error) 		{ doneCallback (this,false); return; }

		// Get the actual path length. If path is <=1 length its too short
		int newLength = p.vectorPath.Count -1;
		// Counts segments of every returned leg, including one that then fails for being too
		// short.
		actualLength += newLength;

		if (newLength <1) { doneCallback (this,false); return; }

        Vector3 endpoint = p.vectorPath[p.vectorPath.Count - 1];
		// Snaps the waypoint to where pathfinding actually ended, so the next leg starts from a
		// reachable spot.
		points[targetPoint] = endpoint;

		// done when we reach the endpoint (first point)
		if (targetPoint == 0) { doneCallback (this,true); return; }

		// else chase next point
		currentPoint = targetPoint;
		targetPoint++;
		// Wraps to index 0, so the final leg closes the loop and ends the chain.
		if (targetPoint >= points.Length) { targetPoint = 0; }

		ABPath next = ABPath.Construct (points [currentPoint], points [targetPoint],SegmentPathReady);
		AstarPath.StartPath(next);
		
	}
}
