/*
 * Defines user records, their menu-group links and permission codes, and fills a UserModel from
 * database rows. Init turns one user row into a UserDto, resolves its facility name and a usable
 * password, and appends it to the model's list. InitGroup then adds menu-group rows to that
 * current Dto. The sentinel users carry ids and codes from eBsAdditions and facility -1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using xEngine;
using xEngine.Framework;
using xWidgets;

namespace peldaBex
{
	/// <summary>
	/// Permission levels are held as string constants, not as an enum.
	/// </summary>
	public class ePermission
	{
		public const string Administrator = "0";
		public const string PowerUser = "1";
		public const string StandardUser = "2";
	}

	public class UserDto
	{
		public int? UID { get; set; }

		public string UFname { get; set; } = string.Empty;

		public string ULname { get; set; } = string.Empty;

		public string ULogin { get; set; } = string.Empty;

		public string UPassword { get; set; } = string.Empty;

		public string UPermission { get; set; } = string.Empty;

		public string USignPass { get; set; } = string.Empty;

		public string USignature { get; set; } = string.Empty;

		public int? UType { get; set; }

		public string ucode { get; set; } = string.Empty;

		public int? ugroup { get; set; }

		public int? ustartup { get; set; }

		public eStatus Status { get; set; }

		public string clientUid { get; set; } = string.Empty;

		public DateTime lastmodified { get; set; } = DateTime.MinValue;

		public string Password { get; set; } = string.Empty;

		public int? facility { get; set; } = null;

		public string FacilityName { get; set; } = string.Empty;
		/// <summary>
		/// For example, UFname "A" and ULname "B" give "A, B " with a trailing space.
		/// </summary>
		public string FullName { get { return UFname + ", " + ULname + " "; } }

		/// <summary>
		/// Filled by InitGroup for this user.
		/// </summary>
		public List<MenuGroupDto> Menues = new List<MenuGroupDto>();

		/// <summary>
		/// Sentinel users; facility -1 sets them apart from real facility ids and from the null
		/// meaning all.
		/// </summary>
		public static UserDto Select = new UserDto { UID = (int)eBsAdditions.Select, ucode = ModelBs.FromType(eBsAdditions.Select), ULname = "Select User", facility = -1 };

		public static  UserDto New = new UserDto { UID = (int)eBsAdditions.New, ucode = ModelBs.FromType(eBsAdditions.New), ULname = "New User", facility = -1 };

		public static  UserDto Default = new UserDto { UID = (int)eBsAdditions.Default, ucode = ModelBs.FromType(eBsAdditions.Default), ULname = "Default User", facility = -1 };

		public static UserDto None = new UserDto { UID = (int)eBsAdditions.None, ucode = ModelBs.FromType(eBsAdditions.None), ULname = "", facility = -1 };
	}

	public class MenuGroupDto
	{
		public int? x_id { get; set; }
		public int? x_grp { get; set; }
		public int? x_menu { get; set; }
		public eStatus Status { get; set; }
	}

	public static class UserModelExtensions
	{
		/// <summary>
		/// Overwrites model_.Dto on each call and appends it to lDto. Called once per row, this
		/// builds the list and leaves Dto holding the last row.
		/// </summary>
		public static void Init(this UserModel model_, DataRow dr)
		{
			model_.Dto = new UserDto
			{
				UID = dr.ToInt("UID"),
				UFname = dr.ToDbString("UFname"),
				ULname = dr.ToDbString("ULname"),
				ULogin = dr.ToDbString("ULogin"),
				UPassword = dr.ToDbString("UPassword"),
				UPermission = dr.ToDbString("UPermission"),
				UType = dr.ToInt("UType"),
				USignPass = dr.ToDbString("USignPass"),
				USignature = dr.ToDbString("USignature"),
				ucode = dr.ToDbString("ucode"),
				ugroup = dr.ToInt("ugroup"),
				ustartup = dr.ToInt("ustartup"),
				clientUid = dr.ToDbString("clientUid"),
				lastmodified = dr.DbToDateTime("lastmodified"),
				facility = dr.ToInt("facility"),
				Status = eStatus.Existing
			};

			// A null facility is shown as "All". Otherwise FacilityModel.FromId must find the
			// facility, because its fname is read directly.
			if (!dr.ToInt("facility").HasValue)
			{ model_.Dto.FacilityName = "All"; }
			else
			{
				model_.Dto.FacilityName = FacilityModel.FromId(dr.ToInt("facility")).fname;
			}

			// A stored value exactly 48 characters long is decrypted into Password; any other
			// length is copied as is.
			if (model_.Dto.UPassword.Length == 48)
			{
				model_.Dto.Password = Crypto.DecryptStringAES(model_.Dto.UPassword, "<AES-KEY-PLACEHOLDER>");
			}
			else
			{
				model_.Dto.Password = model_.Dto.UPassword;
			}

			model_.lDto.Add(model_.Dto);
		}

		/// <summary>
		/// Appends to model_.Dto.Menues, so Dto must already be set, as Init does. Calling this
		/// twice duplicates the entries.
		/// </summary>
		public static void InitGroup(this UserModel model_, DataTable dt_)
		{
			foreach (DataRow dr in dt_.Rows)
			{
				MenuGroupDto menu = new MenuGroupDto
				{
					x_id = dr.ToInt("x_id"),
					x_grp = dr.ToInt("x_grp"),
					x_menu = dr.ToInt("x_menu"),
					Status = eStatus.Existing
				};
				model_.Dto.Menues.Add(menu);
			}
		}
	}
}
