/*
 * Moves the object endlessly along random 31-point splines that LeanTween follows over 30 seconds
 * while facing the direction of travel. Each step is 100 units long, turns a random angle from the
 * previous heading and is clamped to the border box. When a tween ends, the next path starts from
 * the last two points of the old path plus the current position, so the curve carries on.
 */
using UnityEngine;

public class Butterfly : MonoBehaviourEx
{
    public float borderLeft;
    public float borderRight;
    public float borderTop;
    public float borderBottom;

    private Vector3[] pathPoints = null;
    private const int pathPointsCount = 31;
    private const float pathTime = 30f; 
    private const float pathPieceLength = 100f;

    private float dxGlobal;
    private float dyGlobal;

    protected override void Awake()
    {
        base.Awake();
        pathPoints = new Vector3[pathPointsCount];
    }

    void Start ()
    {
        // Offset from local to world coordinates; GetNextPoint adds it to the border values before
        // comparing them with world positions.
        dxGlobal = transform.position.x- transform.localPosition.x;
        dyGlobal = transform.position.y - transform.localPosition.y;

        NewPath();
        LeanTween.moveSpline(gameObject, pathPoints, pathTime).setOrientToPath2d(true).setOnComplete(onCompleteTween);
    }

    private void onCompleteTween()
    {
       int p0i = pathPointsCount - 1;
        NewPath(pathPoints[p0i - 2],pathPoints[p0i - 1],transform.position);
       var tween=LeanTween.moveSpline(gameObject, pathPoints, pathTime).setOrientToPath2d(true).setOnComplete(onCompleteTween);
        // Starts the new tween as if 2 seconds had already passed.
        tween.passed = 2f;
    }

    private Vector3 GetNextPoint(Vector3[] path, int count)
    {
        Vector3 res = new Vector3();
        res.z = transform.position.z;

        // With count 0 there is no previous point, so a zero x and y at the object's z is returned
        // without clamping.
        if (count == 0)
        {
            return res;
        }
        else if (count == 1)
        {
            Vector3 prevPoint = path[0];
            float angle = Random.Range(-45f, 45f) * Mathf.Deg2Rad;

            res.x = prevPoint.x + pathPieceLength * Mathf.Cos(angle);
            res.y = prevPoint.y + pathPieceLength * Mathf.Sin(angle);
        }
        else
        {
            Vector3 prevPoint0 = path[count - 2];
            Vector3 prevPoint1 = path[count - 1];
            // Heading of the last segment in degrees; the next segment turns up to 80 degrees
            // either way from it, so a heading of 90 plus a random 30 gives 120.
            float prevAngle = Mathf.Atan2(prevPoint1.y - prevPoint0.y, prevPoint1.x - prevPoint0.x) * Mathf.Rad2Deg;
            float angle = (prevAngle + Random.Range(-80f, 80f)) * Mathf.Deg2Rad;

            res.x = prevPoint1.x + pathPieceLength * Mathf.Cos(angle);
            res.y = prevPoint1.y + pathPieceLength * Mathf.Sin(angle);
        }
        
        res.x = Mathf.Max(res.x, borderLeft + dxGlobal);
        res.x = Mathf.Min(res.x, borderRight + dxGlobal);
        res.y = Mathf.Max(res.y, borderBottom + dyGlobal);
        res.y = Mathf.Min(res.y, borderTop + dyGlobal);

        return res;
    }
    private void NewPath()
    {
        pathPoints[0] = transform.position;
        for (int i = 1; i < pathPointsCount; ++i)
        {
            pathPoints[i] = GetNextPoint(pathPoints, i);
        }
    }

    private void NewPath(Vector3 p0, Vector3 p1, Vector3 p2)
    {
        pathPoints[0] = p0;
        pathPoints[1] = p1;
        pathPoints[2] = p2;

        for (int i = 3; i < pathPointsCount; ++i)
        {
            pathPoints[i] = GetNextPoint(pathPoints, i);
        }
    }
}
