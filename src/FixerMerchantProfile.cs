/*
 * Asset holding the ordered offer list that FixerMerchantUIController turns into slots, one per
 * non-null entry.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Visitors/Fixer Merchant Profile", fileName = "FixerMerchantProfile")]
public class FixerMerchantProfile : ScriptableObject
{
    [Header("Offers")]
    public List<FixerOfferData> offers = new List<FixerOfferData>();
}
