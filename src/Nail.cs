/*
 * One board nail: its grid cell, the neighbour entries GameLogic fills in, and world points where
 * a ball touches it, with hits above the centre and side bounces level with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SolreTec.Plinko
{
    public class Nail : MonoBehaviour
    {
        public Vector2Int GridPos;
        public List<PathItem> Near = new List<PathItem>();
        public float Radius = 4;

        public Vector3 GetTopHitPos() => At(0, Radius);
        /// <summary>
        /// With Radius 4, x lands 1.2 to 2.8 to the right and y 3.2 up.
        /// </summary>
        public Vector3 GetRandomRightHitPos() => At(Random.Range(0.3f, 0.7f) * Radius, 0.8f * Radius);
        public Vector3 GetRandomLeftHitPos() => At(-Random.Range(0.3f, 0.7f) * Radius, 0.8f * Radius);
        public Vector3 GetLeftSideBouncePos() => At(-Radius, 0);
        public Vector3 GetRightSideBouncePos() => At(Radius, 0);

        public void Hit() => GetComponent<Animator>().SetTrigger("Hit");

        private Vector3 At(float x, float y) => new Vector3(transform.position.x + x, transform.position.y + y, transform.position.z);
    }
}
