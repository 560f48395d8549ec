using UnityEngine;

/// <summary>
/// Sits under a form's enemyGeneratorGroup, so it only runs while that form is active. It queues its
/// enemy whenever LayerController's queue is empty.
/// </summary>
public class EnemyGenerator : MonoBehaviour {

    public GameObject enemyPerfab;

    void Update() {
        LayerController layerController = GameLogic.GetInstance().GetComponent<LayerController>();

        if (layerController.GetGroundItemQueueCount() == 0) {
            layerController.AddGroundItem(enemyPerfab);
        }
    }
}
