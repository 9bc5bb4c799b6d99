/*
 * Geometry helpers for circular arcs through two points and for straight-line tests in 2D.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using System;
using System.Collections.Generic;



public class MathHelper{

	// reference ..http://www.mathopenref.com/coordarcangles.html
	public static Vector2 GetCircleCentre(Vector2 pPos1 , Vector2 pPos2 , float pRadius , int pCircleNo){
		// cc1 = less than 180 || cc2 = grtr than 180

		float tA = (pPos2 - pPos1).magnitude;
		// The centres lie on the perpendicular bisector at distance a from the midpoint. For
		// (0,0), (2,0) and radius √2: a = 1 and the unit perpendicular is (0,1), giving (1,1) for
		// pCircleNo < 1 and (1,-1) otherwise.
		Vector2 tMidPt = (pPos1 + pPos2) / 2.0f;

		if (pCircleNo < 1) {
			// The points must differ and pRadius must be at least half their distance; otherwise
			// the result is NaN.
			float a = Mathf.Sqrt(pRadius * pRadius - (tA*tA/4.0f));

			float cc1_x = tMidPt.x + a * ((pPos1.y - pPos2.y) / tA);
			float cc1_y = tMidPt.y + a * ((pPos2.x - pPos1.x) / tA);
			return new Vector2 (cc1_x, cc1_y);
		}else{
			float a = Mathf.Sqrt(pRadius * pRadius - (tA*tA/4.0f));

			float cc2_x = tMidPt.x - a * ((pPos1.y - pPos2.y) / tA);
			float cc2_y = tMidPt.y - a * ((pPos2.x - pPos1.x) / tA);
			return new Vector2 (cc2_x, cc2_y);
		}
	}


	public static float GetAngleBetweenPointsOnCircle(Vector2 pPt1 , Vector2 pPt2 , float pRadius){
		Vector2 tV = pPt2 - pPt1;
		// Gives the central angle from the chord, 2·asin(chord/2r), at most π. The example above
		// has chord 2 and r √2, giving π/2.
		return (float)(2 * Math.Asin ((tV.magnitude * 0.5) / pRadius));
	}

	public static Vector3[] GetPointsOnArc(Vector2 pPt1 , Vector2 pPt2 , float pRadius , int pNumPts , int pCircleDir , float pZ = 0.0f){
		Vector2 tCentre = GetCircleCentre (pPt1, pPt2, pRadius, pCircleDir);
		float tAngle = GetAngleBetweenPointsOnCircle (pPt1, pPt2, pRadius);

		// The arc starts at pPt1 and advances by the central angle, counter-clockwise on the first
		// circle and clockwise on the second, so it ends at pPt2.
		float tStartAngle = (float)(Math.Atan2 ((double)(pPt1.y - tCentre.y), (double)(pPt1.x - tCentre.x)));

		List<Vector3> tList = new List<Vector3>();

		float tCurAngle = tStartAngle;
		// pNumPts steps produce pNumPts+1 points, both ends included, so pNumPts must be at least
		// 1.
		float tAngleInc = (pCircleDir < 1 ? tAngle : -tAngle) / pNumPts;
		for (int i = 0; i <= pNumPts; ++i) {
			float tX = tCentre.x + pRadius * Mathf.Cos (tCurAngle);
			float tY = tCentre.y + pRadius * Mathf.Sin (tCurAngle);

			tList.Add (new Vector3 (tX, tY, pZ));

			tCurAngle += tAngleInc;
		}

		return tList.ToArray();
	}

	public static void GetLineEquation(Vector2 pPt1 , Vector2 pPt2 , out float pM , out float pB){
		pM = 0.0f;
		pB = 0.0f;

		Vector2 tV = pPt1 - pPt2;

		// find the equation of the line pt1 , pt2
		pM = tV.y / tV.x;
		// The slope is infinite when both points share x. The intercept is solved from pPt2.
		pB = pPt2.y - pM * pPt2.x;
	}

	public static bool IsPointAboveLine(float pM , float pB , Vector2 pPt1){
		float y = pM * pPt1.x + pB;

		// A point exactly on the line returns false.
		if (pPt1.y > y)
			return true;

		return false;
	}
}
