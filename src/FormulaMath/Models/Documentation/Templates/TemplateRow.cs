/*
 * Describes one template table row as an object type plus one bound property name per column. The
 * constructor sizes the column list with nulls. Default then fills the first five columns with
 * option names for value cells or formula cells.
 */
using System;
using System.Collections.Generic;
using FormulaMath.Models.Documentation.WordActions;

namespace FormulaMath.Models.Documentation.Templates
{
	public class TemplateRow
	{
		private Type objectType;

		private List<string> boundProperties = new List<string>();

		public Type ObjectType
		{
			get
			{
				return objectType;
			}
			set
			{
				objectType = value;
			}
		}

		public List<string> BoundProperties
		{
			get
			{
				return boundProperties;
			}
			set
			{
				boundProperties = value;
			}
		}

		/// <summary>
		/// Adds one null per column so BoundProperties holds exactly numColumns entries and can be
		/// assigned by index; zero columns gives an empty list.
		/// </summary>
		public TemplateRow(Type objectType, int numColumns)
		{
			ObjectType = objectType;
			for (int i = 0; i < numColumns; i++)
			{
				BoundProperties.Add(null);
			}
		}

		/// <summary>
		/// Column order is Description, VariableName, Value, Unit, Comment, stored as enum member
		/// names. Columns past index 4 stay null, and for any type other than DocValueCell or
		/// DocFormulaCell every column stays null. For example, numColumns 3 with DocValueCell
		/// gives Description, VariableName, Value.
		/// </summary>
		public static TemplateRow Default(Type type, int numColumns)
		{
			TemplateRow templateRow = new TemplateRow(type, numColumns);
			if (type == typeof(DocValueCell))
			{
				for (int i = 0; i < numColumns; i++)
				{
					if (i == 0)
					{
						templateRow.BoundProperties[i] = WordActions.WordActions.ValueCellOptions.Description.ToString();
					}
					if (i == 1)
					{
						templateRow.BoundProperties[i] = WordActions.WordActions.ValueCellOptions.VariableName.ToString();
					}
					if (i == 2)
					{
						templateRow.BoundProperties[i] = WordActions.WordActions.ValueCellOptions.Value.ToString();
					}
					if (i == 3)
					{
						templateRow.BoundProperties[i] = WordActions.WordActions.ValueCellOptions.Unit.ToString();
					}
					if (i == 4)
					{
						templateRow.BoundProperties[i] = WordActions.WordActions.ValueCellOptions.Comment.ToString();
					}
				}
			}
			else if (type == typeof(DocFormulaCell))
			{
				for (int j = 0; j < numColumns; j++)
				{
					if (j == 0)
					{
						templateRow.BoundProperties[j] = WordActions.WordActions.FormulaCellOptions.Description.ToString();
					}
					if (j == 1)
					{
						templateRow.BoundProperties[j] = WordActions.WordActions.FormulaCellOptions.VariableName.ToString();
					}
					if (j == 2)
					{
						templateRow.BoundProperties[j] = WordActions.WordActions.FormulaCellOptions.Value.ToString();
					}
					if (j == 3)
					{
						templateRow.BoundProperties[j] = WordActions.WordActions.FormulaCellOptions.Unit.ToString();
					}
					if (j == 4)
					{
						templateRow.BoundProperties[j] = WordActions.WordActions.FormulaCellOptions.Comment.ToString();
					}
				}
			}
			return templateRow;
		}
	}
}
