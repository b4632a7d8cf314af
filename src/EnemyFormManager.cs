/*
 * Picks one of three skin prefabs from an index, instantiates it under the enemy root, and passes
 * it to the body, animator and killing-effect components and to Enemy.sight. Setup acts once;
 * later calls are ignored.
 */
using UnityEngine;

public class EnemyFormManager : MonoBehaviour
{
	[SerializeField] private Transform rootOfEnemy;
	[SerializeField] private Enemy enemy;
	[SerializeField] private EnemyBodyController enemyBodyController;
	[SerializeField] private EnemyAnimatorController enemyAnimatorController;
	[SerializeField] private EnemyKillingEffect enemyKillingEffect;

	[SerializeField] private EnemySkin prefabEnemySkinA;
	[SerializeField] private EnemySkin prefabEnemySkinB;
	[SerializeField] private EnemySkin prefabEnemySkinC;

	private EnemySkin generatedSkin;

	private bool didSetup;

	public void Setup(int index)
	{
		if (didSetup)
			return;
		didSetup = true;

		// Index modulo 3 cycles A, C, B: 0 gives A, 1 gives C, 2 and 5 give B; a negative index
		// such as -1 leaves remainder -1 in C#, so it also gives B.
		if(index%3==0)
			SetActiveForm(EnemyForm.A);
		else if (index % 3 == 1)
			SetActiveForm(EnemyForm.C);
		else 
			SetActiveForm(EnemyForm.B);
	}

	private void SetActiveForm(EnemyForm enemyForm)
	{
		switch (enemyForm)
		{
			case EnemyForm.A:
				generatedSkin = Instantiate(prefabEnemySkinA, rootOfEnemy);
				break;
			case EnemyForm.B:
				generatedSkin = Instantiate(prefabEnemySkinB, rootOfEnemy);
				break;
			case EnemyForm.C:
				generatedSkin = Instantiate(prefabEnemySkinC, rootOfEnemy);
				break;

		}

		// EnemyBodyController.SetEnemySkin also locates the Player and sets the IK target.
		enemyBodyController.SetEnemySkin(generatedSkin);
		enemyAnimatorController.SetEnemySkin(generatedSkin);
		enemyKillingEffect.SetEnemySkin(generatedSkin);
		enemy.sight = generatedSkin.sight;
	}
}
