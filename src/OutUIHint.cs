/*
 * Moves a hint to a given height while keeping its x and z, then fires its Animator "Play"
 * trigger; Hide deactivates the object.
 */
using UnityEngine;

namespace SolreTec.Plinko
{
    public class OutUIHint : MonoBehaviour
    {
        private Animator Anima;

        public void Play(Vector3 pos)
        {
            transform.position = new Vector3(transform.position.x, pos.y, transform.position.z);
            Anima = GetComponent<Animator>();
            Anima.SetTrigger("Play");
        }

        public void Hide() => gameObject.SetActive(false);
    }
}
