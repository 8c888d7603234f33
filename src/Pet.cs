/*
 * A saved pet, tied to its PetDefinition, with no extra state.
 */
using UnityEngine;

public class Pet : Entity<Pet, PetDefinition>
{
}
