/*
 * When the bubble first touches anything in a 2D collision, its GameObject is destroyed.
 */
using UnityEngine;

public class bubble : MonoBehaviour {

void OnCollisionEnter2D(Collision2D other){
Destroy(gameObject);
}
}
